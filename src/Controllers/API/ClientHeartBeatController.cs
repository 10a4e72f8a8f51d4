/*
 * Heartbeat endpoint that echoes the posted client message back in a success response, without
 * validating or storing it, so a client can confirm the service answers.
 */
using CALNELIA.DTO.Microplate;
using CALNELIA.DTO.Plasma.ArchiveInfoForReciveMgmt;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using NPOI.HPSF;
using System.Net.Http;
using System.Web.Http;

namespace CALNELIA.Web.Controllers.API
{
    public class ClientHeartBeatController:BaseApiController
    {
        [System.Web.Http.HttpPostAttribute]
        public HttpResponseMessage TestClientHeartBeat(ClientHeartBeatModel clientMsg)
        {
            return SuccessResponse(clientMsg);
        }
    }
}
