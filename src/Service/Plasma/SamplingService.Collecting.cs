using System;
using System.Linq;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface ISamplingService
    {
        bool NeedNewBloodSpep(string supplyNum);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class SamplingService
    {
        /// <summary>Whether the donor of the supply number is due an electrophoresis (SPEP) sample: none taken at this
        /// registration, and no passed electrophoresis of a sample collected within the interval (the first number of
        /// SpepSampleCollectInterval, in days). NoRegistrationException when there is no such registration.</summary>
        public bool NeedNewBloodSpep(string supplyNum)
        {
            int.TryParse(ServiceManagerFactory.CreateSettingService(UserId).GetStringValue(SettingKeyEnum.SpepSampleCollectInterval).Split(',')[0], out var days);
            var since = DateTime.Today.AddDays(-days);
            using (var db = NewContext())
            {
                var r = db.Registrations.FirstOrDefault(e => e.SupplyNum == supplyNum) ?? throw new NoRegistrationException(supplyNum);
                if (db.BloodSamples.Any(s => s.RegistrationId == r.Id && s.SampleType == SampleTypeEnum.ProteinSample)) return false;
                return !(from b in db.BloodSpeps
                         join s in db.BloodSamples on b.SampleId equals s.Id
                         where b.ArchiveId == r.ArchiveId && b.SpepResult == TestResultEnum.Passed && s.CollectDate > since
                         select b.Id).Any();
            }
        }
    }
}
