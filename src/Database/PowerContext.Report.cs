/*
 * Adds the ReportCondition set to PowerContext.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<ReportCondition> ReportConditions { get; set; }
    }
}
