/*
 * Extends BloodSampleModel with a registration id and object, two flags that start false, and a
 * nullable score.
 */
using CALNELIA.Web.Areas.Regist.Models;
using System;

namespace CALNELIA.Web.Areas.Sampling.Models
{
    public class BloodSampleDisplayModel : BloodSampleModel
    {
        public System.Guid RegistrationId { get; set; }

        public RegistrationModel Registration { get; set; }

        public bool OnlyRevist { get; set; }=false;

        public bool CreateHB { get; set; }=false;

        public Double? Score { get; set; }
    }
}
