/*
 * Adds to PowerContext the sets for sub medical records and for the handling items and follow-up
 * records of collecting reactions.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<SubMedicalRecord> SubMedicalRecords { get; set; }
        public DbSet<CollectingReactionHandlingItem> CollectingReactionHandlingItems { get; set; }
        public DbSet<CollectingReactionFollowRecord> CollectingReactionFollowRecords { get; set; }
    }
}
