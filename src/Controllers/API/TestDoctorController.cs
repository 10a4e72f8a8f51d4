/*
 * Lists the configured test doctors by reading the configuration entries in the "TestDoctors"
 * group and returning each entry's value as a doctor name.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using CALNELIA.Service;
using CALNELIA.Web.Models;
using System.Collections.Generic;

namespace CALNELIA.Web.Controllers.API
{
    public class TestDoctorController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage GetTestDoctors(MicroplateTestDoctorModel model)
        {
            List<MicroplateTestDoctorModel> list = new List<MicroplateTestDoctorModel>();

            var configSvc = ServiceManagerFactory.CreateConfigurationService(Guid.Empty);
            // The list holds one model per configuration entry, in the order the service returns
            // them; an empty group yields an empty list.
            var Doctors = configSvc.GetConfiguratuinByGroup("TestDoctors");
            foreach (var d in Doctors)
            {
                var dModel = new MicroplateTestDoctorModel()
                {
                    DoctorName = d.Value
                };
                list.Add(dModel);
            }
            return SuccessResponse(list);

        }
    }
}
