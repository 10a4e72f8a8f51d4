/*
 * Returns microplate auditor names as a success response, built from the configuration entries
 * stored under the MicropalteAuditor group. Each entry's value becomes one model with only its
 * auditor name set, and the posted model is never read.
 */
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;

using System.Net.Http;
using System.Web.Http;

namespace CALNELIA.Web.Controllers.API
{
    public class MicroplateAuditorController : BaseApiController
    {
        [HttpPost]

        public HttpResponseMessage GetMicroplateAuditor(MicropalteAuditorModel model)
        {
            var combolist = new List<MicropalteAuditorModel>();

            var _configurationDTO = ServiceManagerFactory.CreateConfigurationService(Guid.Empty);
            IList<ConfigurationDTO> configationDTOs = _configurationDTO.GetConfiguratuinByGroup(ConfigurationGroupEnum.MicropalteAuditor.ToString());
            // Entries keep the order the service returns them in; an empty group still yields a
            // success response with an empty list.
            foreach (var it in configationDTOs)
            {
                MicropalteAuditorModel item = new MicropalteAuditorModel(){
                    MicropalteAuditorName = it.Value
                };
                combolist.Add(item);
            }

            return SuccessResponse<List<MicropalteAuditorModel>>(combolist);
        }
    }
}
