/*
 * Reads the most recent quick check, ordered by Created, either for one blood sample or for every
 * sample carrying a supply number. When several samples share a supply number, the newest check
 * across all of them wins.
 */
using System;
using System.Linq;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;

namespace CALNELIA.Service.Plasma
{
    public partial interface IQuickCheckResultService
    {
        QuickCheckResultDto GetCheckResultByBloodSampleId(Guid sampleId);
        QuickCheckResultDto GetCheckResultBySupplyNum(string supplyNum);
    }

    public partial class QuickCheckResultService
    {
        /// <summary>The sample's latest check; null when none.</summary>
        public QuickCheckResultDto GetCheckResultByBloodSampleId(Guid sampleId)
        {
            using (var db = NewContext())
                return db.QuickCheckResults.Where(c => c.SampleId == sampleId).OrderByDescending(c => c.Created).FirstOrDefault().CopyTo(new QuickCheckResultDto());
        }

        /// <summary>The latest check of the samples of the supply number; null when none.</summary>
        public QuickCheckResultDto GetCheckResultBySupplyNum(string supplyNum)
        {
            // The join keeps only checks whose sample row exists, so a check whose SampleId points
            // to no sample is never returned here.
            using (var db = NewContext())
                return (from c in db.QuickCheckResults
                        join s in db.BloodSamples on c.SampleId equals s.Id
                        where s.SupplyNum == supplyNum
                        orderby c.Created descending
                        select c).FirstOrDefault().CopyTo(new QuickCheckResultDto());
        }
    }
}
