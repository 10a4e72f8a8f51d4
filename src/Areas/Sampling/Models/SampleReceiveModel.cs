/*
 * Extends the receive query model with a selected sample, its id and a revisit flag kept as a
 * string, and sets the query's start date from a stored setting during construction.
 */
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Sampling.Models
{
    public class SampleReceiveModel : BloodSampleReceiveQueryModel
    {
        public SampleReceiveModel() : base()
        {
            var service = ServiceManagerFactory.CreateSettingService(Guid.Empty);
            // base() runs first, so this value replaces any From the base set. For example, a
            // stored value of 3 makes From three days before now, at the current clock time.
            var daybefore = service.GetIntValue(SettingKeyEnum.Receivefromdaybefore.ToString(), (SettingDTO)null);
            this.From = System.DateTime.Now.AddDays(-daybefore);
        }

        public BloodSampleModel BloodSample { get; set; }

        public System.Guid SampleId { get; set; }

        public string IsRevisit { get; set; }

    }
}
