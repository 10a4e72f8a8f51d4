/*
 * Adds to PowerContext the sets for BloodSampleHB, temporary blood samples and blood test
 * consumables.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<BloodSampleHB> BloodSampleHBs { get; set; }
        public DbSet<TempBloodSample> TempBloodSamples { get; set; }
        public DbSet<BloodTestConsumables> BloodTestConsumables { get; set; }
    }
}
