/*
 * Adds to PowerContext the sets for HBsAgAntibodyInject and BiologicalResponse rows.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<HBsAgAntibodyInject> HBsAgAntibodyInjects { get; set; }
        public DbSet<BiologicalResponse> BiologicalResponses { get; set; }
    }
}
