/*
 * View model for one vaccine appointment: the form fields the controller copies into an
 * AppointmentDTO, plus the nested archive and vaccine for display.
 */
using System;
using System.Web;
using CALNELIA.Utility.Enum;
using System.ComponentModel.DataAnnotations;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Vaccine.Models
{
    public class AppointmentModel:ModelBase
    {
        [Display(Name="供血浆证号")]
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// 预约时间
        /// </summary>
        [Display(Name="预约时间")]
        public DateTime AppointmentDate { get; set; }

        [Display(Name="疫苗类型")]
        public Guid VaccineId { get; set; }

        [Display(Name="免疫类型")]
        public ImmunityType Type { get; set; }

        /// <summary>
        /// The controller treats 0 as no dose and stores only nonzero values as presets.
        /// </summary>
        [Display(Name="剂量")]
        public float Dose { get; set; }

        [Display(Name="单位")]
        public string Unit { get; set; }

        public string Creator { get; set; }

        [Display(Name="处理标志")]
        public bool HandleFlag { get; set; }

        public DateTime Updated { get; set; }

        public string BranchCode { get; set; }

        /// <summary>
        /// The controller's Create actions always set this to a non-null ArchiveModel, left empty
        /// when no usable archive was found.
        /// </summary>
        public Regist.Models.ArchiveModel Archive { get; set; }

        public VaccineModel Vaccine { get; set; }

        public DateTime Created { get; set; }

    }
}
