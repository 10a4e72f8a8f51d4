/*
 * Adds to PowerContext the sets for boxes, warehouse-in and warehouse-out bills, and quick freezes
 * of plasma.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<Package> Packages { get; set; }
        public DbSet<WarehouseIn> WarehouseIns { get; set; }
        public DbSet<WarehouseOut> WarehouseOuts { get; set; }
        public DbSet<QuickFreeze> QuickFreezes { get; set; }
    }
}
