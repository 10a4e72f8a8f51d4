/*
 * Adds to PowerContext the sets for equipment, station summaries, workers, compliance checks, cold
 * chain records, and devices with their acceptances and checks. Several keep singular property
 * names, so code reaches them as context.Worker or context.Equipment.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<Equipment> Equipment { get; set; }
        public DbSet<In_exp> In_exp { get; set; }
        public DbSet<StationSummary> StationSummary { get; set; }
        public DbSet<Worker> Worker { get; set; }
        public DbSet<ComplianceCheck> ComplianceCheck { get; set; }
        public DbSet<Dissension> Dissension { get; set; }
        public DbSet<ColdChainRecord> ColdChainRecords { get; set; }
        public DbSet<DeviceInfo> DeviceInfos { get; set; }
        public DbSet<DeviceAccept> DeviceAccepts { get; set; }
        public DbSet<DeviceAcceptItem> DeviceAcceptItems { get; set; }
        public DbSet<DeviceCheck> DeviceChecks { get; set; }
    }
}
