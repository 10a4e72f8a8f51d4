/*
 * Provides one POST endpoint that marks a blood test result as available. The endpoint loads the
 * result by id through the sampling service, converts it to the view model and sets its status. It
 * then converts the result and its sample back to DTOs and saves them in one update call. Any
 * exception becomes an internal server error response.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System.Web.Http;
using static CALNELIA.Web.Controllers.API.ValidateBloodTestController;
using CALNELIA.Service;
using System;
using System.Net.Http;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility;


namespace CALNELIA.Web.Controllers.API
{
    public class ValidateBloodTestController : BaseApiController
    {
        public class AuditModel
        {
            public Guid Id { get; set; }
        }


        [HttpPost]
        public HttpResponseMessage Audit(AuditModel m)
        {
            try
            {
                BloodTestResultDTO result = ServiceManagerFactory.CreateSamplingService(Guid.Empty).GetTestResult(m.Id);
                Areas.BloodTest.Models.BloodTestResultModel rm = ModelTransfer.BloodTestResultTransfer(result, true);
                // This status change is the only edit made between loading and saving; every other
                // field goes back as it was read.
                rm.Status = CALNELIA.Utility.Enum.AvailableOrNotEnum.Available;
                BloodTestResultDTO rto = ModelTransfer.BloodTestResultTransfer(rm);
                BloodSampleDTO bto = ModelTransfer.BloodSampleTransfer(rm.Sample);
                bool re = ServiceManagerFactory.CreateSamplingService(Guid.Empty).UpdateTestResult(rto, bto, true, false);
                return SuccessResponse("审查成功");
          }
            catch (Exception ex)
            {
                return InternalServerErrorResponse("审查失败", ex);
            }
        }



    }
}
