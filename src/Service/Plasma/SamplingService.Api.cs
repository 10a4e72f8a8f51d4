/*
 * Serves the lab (microplate) side of blood sampling: listing samples awaiting test, finding one
 * awaiting receipt and optionally receiving it, and reading or updating samples and their test
 * results. Each public method opens its own context with NewContext and disposes it before
 * returning. ToMicroplate and Tests are the shared mappers, so the dashboard, the single lookup
 * and both result queries produce the same shapes. Receipt goes through ReceiveSampleBy, which
 * fills a receiving DTO from the user's record and hands it to ReceiveSample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Microplate;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Service.UserMgm;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface ISamplingService
    {
        IList<MicroplateArchiveDTO> GetArchiveForMicroplateDashBoard();
        MicroplateArchiveDTO GetArchiveForMicroplate(string userName, SampleTestTypeEnum testType, string supplyNum);
        MicroplateArchiveDTO GetArchiveForMicroplateForOne(string userName, SampleTestTypeEnum testType, string supplyNum, bool autoReceive);
        IList<BloodSampleDTO> GetSamplesBytime(DateTime from, DateTime to);
        IList<BloodSampleDTO> GetRejectSample(IList<string> supplyNums);
        IList<BloodTestResultDTO> GetTestResult(string sampleNum);
        IList<BloodTestResultDTO> GetTestResultsByArchiveId(Guid archiveId);
        bool UpdateSample(BloodSampleDTO dto);
    }
}

namespace CALNELIA.Service.Plasma
{
    /// <summary>The samples as the microplate (lab) clients list and receive them: routine (常规) tests are made of exam
    /// samples, special (特殊) ones of revisit samples.</summary>
    public partial class SamplingService
    {
        /// <summary>
        /// Applied in memory by GetSamplesBytime; it is the same type rule the dashboard query
        /// writes inline.
        /// </summary>
        private static bool Testable(SampleTypeEnum type) => type == SampleTypeEnum.Registration || type == SampleTypeEnum.Revisit;

        /// <summary>
        /// Registration maps to Routine and every other type to Special; a missing PersonalInfo
        /// gives a null Name and Male gender, and a missing BloodType gives Unknown.
        /// </summary>
        private static MicroplateArchiveDTO ToMicroplate(BloodSample s, Archive a) => new MicroplateArchiveDTO
        {
            SampleId = s.Id, SupplyNum = s.SupplyNum, SampleNum = s.SampleNum, SampleType = s.SampleType,
            SampleTestType = s.SampleType == SampleTypeEnum.Registration ? SampleTestTypeEnum.Routine : SampleTestTypeEnum.Special,
            Name = a.PersonalInfo?.Name, Code = a.ArchiveCode, PlasmaCard = a.PlasmaCard, Gender = a.PersonalInfo?.Gender ?? GenderEnum.Male,
            BloodType = a.BloodType ?? BloodTypeEnum.Unknown, RegisterType = (PlasmaTypeShortNameEnum)s.PlasmaType
        };

        /// <summary>The exam and revisit samples received today that have no test yet; SampleNotFoundException when none.</summary>
        public IList<MicroplateArchiveDTO> GetArchiveForMicroplateDashBoard()
        {
            // Today is midnight, so the query takes every sample received since the start of the
            // current day.
            var today = DateTime.Today;
            using (var db = NewContext())
            {
                // PersonalInfo is projected next to the archive so it is loaded in the same query
                // before ToMicroplate reads it. A sample whose only results are void (作废) still
                // counts as awaiting test.
                var list = (from s in db.BloodSamples
                            join a in db.Archives on s.Archiveid equals a.Id
                            where s.SampleState == SampleStateEnum.Received && s.ReceiveDate >= today
                                  && (s.SampleType == SampleTypeEnum.Registration || s.SampleType == SampleTypeEnum.Revisit)
                                  && !db.BloodTestResults.Any(t => t.SampleId == s.Id && t.Status != AvailableOrNotEnum.作废)
                            orderby s.ReceiveDate
                            select new { s, a, a.PersonalInfo }).ToList();
                // An empty day is reported as an exception, not an empty list, so callers must
                // catch it.
                if (list.Count == 0) throw new SampleNotFoundException("今天没有待检验的血样");
                return list.Select(e => ToMicroplate(e.s, e.a)).ToList();
            }
        }

        public MicroplateArchiveDTO GetArchiveForMicroplate(string userName, SampleTestTypeEnum testType, string supplyNum) =>
            GetArchiveForMicroplateForOne(userName, testType, supplyNum, false);

        /// <summary>The latest sample of the supply (or sample) number and the test type that waits for receipt, with its donor;
        /// null when there is none. autoReceive: the user receives it.</summary>
        public MicroplateArchiveDTO GetArchiveForMicroplateForOne(string userName, SampleTestTypeEnum testType, string supplyNum, bool autoReceive)
        {
            // Special selects revisit samples; any other test type selects exam (Registration)
            // samples.
            var type = testType == SampleTestTypeEnum.Special ? SampleTypeEnum.Revisit : SampleTypeEnum.Registration;
            using (var db = NewContext())
            {
                // The input is matched against both the supply and the sample number; when several
                // waiting samples match, the newest collected wins.
                var s = db.BloodSamples.Where(e => (e.SupplyNum == supplyNum || e.SampleNum == supplyNum) && e.SampleType == type
                                                   && e.SampleState == SampleStateEnum.NotReceived).OrderByDescending(e => e.CollectDate).FirstOrDefault();
                if (s == null) return null;
                // The DTO is built before receipt, so it describes the sample as it stood; First
                // throws if the sample's archive row is absent.
                var dto = ToMicroplate(s, db.Archives.Include("PersonalInfo").First(a => a.Id == s.Archiveid));
                // A failed receipt turns the whole result into null even though a sample was
                // found.
                if (autoReceive && !ReceiveSampleBy(s.Id, userName, null)) return null;
                return dto;
            }
        }

        /// <summary>Receives the sample (when it waits for receipt) in the name and department of the user.</summary>
        public bool ReceiveSampleBy(Guid sampleId, string userName, DateTime? receiveDate)
        {
            // When the user is not found, Receiver falls back to the raw userName and the
            // department fields stay null; DeptCode fills both the org and the dept id.
            var user = new UserManagementService(UserId).GetUser(userName);
            return ReceiveSample(new BloodSampleDTO
            {
                Id = sampleId, SampleState = SampleStateEnum.Received, Receiver = user?.Name ?? userName, ReceiveOrgId = user?.DeptCode,
                ReceiveDeptId = user?.DeptCode, ReceiveDeptName = user?.DeptName, ReceiveDate = receiveDate
            });
        }

        /// <summary>The exam and revisit samples collected from..to with their archives.</summary>
        public IList<BloodSampleDTO> GetSamplesBytime(DateTime from, DateTime to)
        {
            // Both bounds are inclusive; the type filter runs after ToList, so samples of every
            // type in the range are loaded first.
            using (var db = NewContext())
                return (from s in db.BloodSamples
                        join a in db.Archives on s.Archiveid equals a.Id
                        where s.CollectDate >= @from && s.CollectDate <= to
                        select new { s, a, a.PersonalInfo }).ToList().Where(e => Testable(e.s.SampleType)).Select(e => ToDto(e.s, e.a)).ToList();
        }

        /// <summary>The samples of the supply numbers that wait for receipt (and may be refused); SampleNotFoundException for a
        /// number that has none.</summary>
        public IList<BloodSampleDTO> GetRejectSample(IList<string> supplyNums)
        {
            // A null list yields an empty result; each number is queried on its own, and the first
            // number without a waiting sample throws, discarding the rest.
            using (var db = NewContext())
                return (supplyNums ?? new List<string>()).Select(num => ToDto(db.BloodSamples
                    .Where(s => s.SupplyNum == num && s.SampleState == SampleStateEnum.NotReceived).OrderByDescending(s => s.CollectDate)
                    .FirstOrDefault() ?? throw new SampleNotFoundException($"流水号{num}没有待接收的血样"))).ToList();
        }

        /// <summary>
        /// Void results are filtered in the database; the rows are materialised before CopyTo so
        /// the mapping runs in memory, newest DateCollected first.
        /// </summary>
        private static IList<BloodTestResultDTO> Tests(IQueryable<BloodTestResult> tests) =>
            tests.Where(t => t.Status != AvailableOrNotEnum.作废).OrderByDescending(t => t.DateCollected).ToList()
                .Select(t => t.CopyTo(new BloodTestResultDTO())).ToList();

        /// <summary>The tests (not void) of the samples with the sample number.</summary>
        public IList<BloodTestResultDTO> GetTestResult(string sampleNum)
        {
            // A sample number shared by several samples returns the results of all of them
            // together.
            using (var db = NewContext())
                return Tests(db.BloodTestResults.Where(t => db.BloodSamples.Any(s => s.Id == t.SampleId && s.SampleNum == sampleNum)));
        }

        /// <summary>The tests (not void) of the archive's samples, newest first.</summary>
        public IList<BloodTestResultDTO> GetTestResultsByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return Tests(db.BloodTestResults.Where(t => db.BloodSamples.Any(s => s.Id == t.SampleId && s.Archiveid == archiveId)));
        }

        public bool UpdateSample(BloodSampleDTO dto)
        {
            using (var db = NewContext())
            {
                // The exception carries the id as text when no sample has it.
                var sample = db.BloodSamples.FirstOrDefault(s => s.Id == dto.Id) ?? throw new SampleNotFoundException(dto.Id.ToString());
                // Every other property is overwritten from the DTO, including nulls; Id, Archiveid
                // and Created keep their stored values.
                dto.CopyTo(sample, "Id", "Archiveid", "Created");
                // Stamped after the copy so the DTO's own Updated value is overridden.
                sample.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }
    }
}
