using System;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface ISamplingService
    {
        BloodSampleDTO GetLastSample(Guid archiveId);
        BloodTestResultDTO GetLastTestResult(Guid archiveId);
    }

    /// <summary>The donors' blood samples and their lab tests.</summary>
    public partial class SamplingService : ServiceBase, ISamplingService
    {
        public SamplingService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest sample; NotFoundException when none.</summary>
        public BloodSampleDTO GetLastSample(Guid archiveId)
        {
            using (var db = NewContext())
                return db.BloodSamples.Where(s => s.Archiveid == archiveId).OrderByDescending(s => s.CollectDate).FirstOrDefault()
                    .CopyTo(new BloodSampleDTO()) ?? throw new NotFoundException(archiveId.ToString());
        }

        /// <summary>The latest test (not void) of the archive's samples, with its sample;
        /// SampleTestResultNotFoundException when none.</summary>
        public BloodTestResultDTO GetLastTestResult(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var last = (from t in db.BloodTestResults
                            join s in db.BloodSamples on t.SampleId equals s.Id
                            where s.Archiveid == archiveId && t.Status != AvailableOrNotEnum.作废
                            orderby t.Created descending
                            select new { t, s }).FirstOrDefault() ?? throw new SampleTestResultNotFoundException(archiveId.ToString());
                var dto = last.t.CopyTo(new BloodTestResultDTO());
                dto.Sample = last.s.CopyTo(new BloodSampleDTO());
                return dto;
            }
        }
    }
}
