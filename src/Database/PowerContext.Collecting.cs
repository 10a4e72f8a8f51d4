/*
 * Adds to PowerContext the sets for scrapped plasma records and for the responses to unqualified
 * archives and unqualified plasma.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<ScrapPlasmaRecord> ScrapPlasmaRecords { get; set; }
        public DbSet<UnqualifiedArchiveHandleResponse> UnqualifiedArchiveHandleResponses { get; set; }
        public DbSet<UnqualifiedPlasmaHandleResponse> UnqualifiedPlasmaHandleResponses { get; set; }
    }
}
