/*
 * Accepts an approval request by POST, passes it unchanged to the archive service, and returns
 * whatever the service gives back with status 200.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using System;
using System.Net.Http;
using System.Web.Http;


namespace CALNELIA.Web.Controllers.API
{
    public class ApproveController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage Post(ApproveArchiveDto approveArchive)
        {
            // Like every service in these controllers, it is created with an empty Guid.
            var archiveService = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
            var result = archiveService.Approve(approveArchive);
            return SuccessResponse(result);
        }
    }
}
