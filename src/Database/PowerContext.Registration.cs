/*
 * Adds to PowerContext the sets for what follows a donor registration: plasma, collecting
 * reactions, physical exams, X-ray, ECG and medical records, blood samples and tests, quick
 * checks, vaccinations and plasma status handling.
 */
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        /// <summary>
        /// Plasma, PhysicalExamRecord, XRayRecord, MedicalRecord, BloodSample and BloodTestResult
        /// are in HistoryTables, so each SaveChanges writes a History row for every added, changed
        /// or deleted entity of theirs.
        /// </summary>
        public DbSet<Plasma> Plasmas { get; set; }
        public DbSet<CollectingReaction> CollectingReactions { get; set; }
        public DbSet<CollectingReactionItem> CollectingReactionItems { get; set; }
        public DbSet<PhysicalExamRecord> PhysicalExamRecords { get; set; }
        public DbSet<XRayRecord> XRayRecords { get; set; }
        public DbSet<Electrocardiogram> Electrocardiograms { get; set; }
        public DbSet<MedicalRecord> MedicalRecords { get; set; }
        public DbSet<ModifiedPlasmaStatus> ModifiedPlasmaStatuses { get; set; }
        public DbSet<BloodSample> BloodSamples { get; set; }
        public DbSet<BloodTestResult> BloodTestResults { get; set; }
        public DbSet<BloodSpep> BloodSpeps { get; set; }
        public DbSet<QuickCheckResult> QuickCheckResults { get; set; }
        public DbSet<HBsAgAntibodyRecord> HBsAgAntibodyRecords { get; set; }
        public DbSet<TCUTest> TCUTests { get; set; }
        public DbSet<Appointment> Appointments { get; set; }
        public DbSet<InjectInfo> InjectInfos { get; set; }
        public DbSet<PlasmaStatusHandle> PlasmaStatusHandles { get; set; }
        public DbSet<RejectPlasmaReason> RejectPlasmaReasons { get; set; }
    }
}
