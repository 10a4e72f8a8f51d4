/*
 * Adds to PowerContext the sets for canteen meals, plasma card status records, card deliveries and
 * donor messages.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<Canteen> Canteens { get; set; }
        public DbSet<PlasmaCardRecord> PlasmaCardRecords { get; set; }
        public DbSet<DeliverRecord> DeliverRecords { get; set; }
        public DbSet<Message> Messages { get; set; }
    }
}
