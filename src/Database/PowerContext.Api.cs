/*
 * Adds the MicroplateData set and its MicroplateDataDetail set to the shared PowerContext.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<MicroplateData> MicroplateDatas { get; set; }
        public DbSet<MicroplateDataDetail> MicroplateDataDetails { get; set; }
    }
}
