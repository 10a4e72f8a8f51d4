/*
 * Converts uploaded OD info to a DTO and passes it to the microplate data service, which creates
 * or updates the stored record, then maps the outcome to an HTTP response.
 */
using CALNELIA.DTO.Microplate;
using CALNELIA.Service;
using CALNELIA.Web.Models;
using CALNELIA.Web.Models.Microplate;

using System;


using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace CALNELIA.Web.Controllers.API
{
    public class MicroplateDataController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage CreateMicroplateData(Pifa_UpLoadODInfo model)
        {
            try
            {

                MicroplateDataDTO microplateDataDTO = ModelTransfer.MicroplateDataTransfer(model);
                bool flag = ServiceManagerFactory.CreateMicroplateDataService().CreateOrUpdateMicroplateData(microplateDataDTO);

                // A false result from the service falls through to a bad request.
                if (flag)
                {
                    return SuccessCreatedResponse();
                }
                return BadRequestResponse("400 BadRequest");
            }
            catch (Exception ex)
            {
                // Any exception from the conversion or the service becomes an internal server
                // error carrying its message.
                return InternalServerErrorResponse(ex.Message, ex);
            }

        }

    }
}
