/*
 * Extends BloodSampleModel with four revisit fields; RevistDate is nullable, and all of them stay
 * null until assigned.
 */
using CALNELIA.Web.Areas.Regist.Models;
using System;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Sampling.Models
{
    public class BloodSampleRevisitModel : BloodSampleModel
    {
        public System.Nullable<DateTime> RevistDate { get; set; }
        public string RevistSupplySn { get; set; }
        public string RevistCollecter { get; set; }
        public string RevisitSerialNum { get; set; }
    }
}
