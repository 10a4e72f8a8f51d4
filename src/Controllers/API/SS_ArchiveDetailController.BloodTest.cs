/*
 * Returns a donor archive's test results to the self-service archive detail API. It keeps only
 * those whose Status is Available and turns every enum item into its description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models.SelfServerConsult;

namespace CALNELIA.Web.Controllers.API
{
    public partial class SS_ArchiveDetailController
    {
        /// <summary>
        /// 检验结果（已审核的）
        /// </summary>
        public List<M_BloodTestResult> GetBloodTestResults(Guid id)
        {
            // The sampling service is created with Guid.Empty. Any result whose Status is not
            // Available is dropped before mapping, so M_BloodTestResult carries only strings and
            // dates, never enum values.
            return ServiceManagerFactory.CreateSamplingService(Guid.Empty).GetTestResultsByArchiveId(id)
                .Where(t => t.Status == AvailableOrNotEnum.Available)
                .Select(t => new M_BloodTestResult
                {
                    DateCollected = t.DateCollected,
                    SupplyNum = t.SupplyNum,
                    TestType = t.TestType.ToDescription(),
                    ALT = t.ALT.ToDescription(),
                    TP = t.TP.ToDescription(),
                    HBsAg = t.HBsAg.ToDescription(),
                    HCVAb = t.HCVAb.ToDescription(),
                    Syphilis = t.Syphilis.ToDescription(),
                    Result = t.Result.ToDescription()
                }).ToList();
        }
    }
}
