/*
 * Adds to PowerContext the sets for Payment, Integral and AwardVindicate; Payment rows also get
 * History entries when saved.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<Payment> Payments { get; set; }
        public DbSet<Integral> Integrals { get; set; }
        public DbSet<AwardVindicate> AwardVindicates { get; set; }
    }
}
