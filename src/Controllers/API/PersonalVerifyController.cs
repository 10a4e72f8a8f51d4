/*
 * Returns status 200 with a bare boolean for a sample number: false when any of its blood test
 * results has status NotAvailable, and true otherwise, including when no results exist.
 */
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Net.Http;
using System.Web.Http;

namespace CALNELIA.Web.Controllers.API
{
    public class PersonalVerifyController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage CanSampleOrder(MicroplateArchiveModel archiveModel)
        {
            bool isValid = true;
            var samplingService = ServiceManagerFactory.CreateSamplingService(Guid.Empty);            
            var bloodTestResult = samplingService.GetTestResult(archiveModel.SampleNum);
            if (bloodTestResult.Count > 0)
            {
                foreach (var item in bloodTestResult)
                {
                    // The loop does not stop at the first NotAvailable item, and later items never
                    // set the flag back to true.
                    if (item.Status == AvailableOrNotEnum.NotAvailable)
                        isValid = false;
                }
            } 
            return SuccessResponse(isValid);
        }
    }
}
