/*
 * Adds to PowerContext the material sets: goods groups, repository-in details, repository-outs and
 * purchase plans with their details; Goods, Repositories and RepositoryIns are declared in
 * PowerContext.cs.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<GoodsGroup> GoodsGroups { get; set; }
        public DbSet<RepositoryInDetail> RepositoryInDetails { get; set; }
        public DbSet<RepositoryOut> RepositoryOuts { get; set; }
        public DbSet<RepositoryOutDetail> RepositoryOutDetails { get; set; }
        public DbSet<PurchasePlan> PurchasePlans { get; set; }
        public DbSet<PurchasePlanDetail> PurchasePlanDetails { get; set; }
    }
}
