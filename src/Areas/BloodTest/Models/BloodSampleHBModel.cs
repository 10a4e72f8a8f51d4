/*
 * Holds one HB entry for a collected sample: a normal-or-not flag and an optional numeric value.
 * It is tied to optional sample and registration ids and to an archive, with supply number, plasma
 * card, ID number, daily order, doctor, branch code and timestamps. Data only, no logic.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BloodSampleHBModel : ModelBase
    {
        public Guid? SampleId { get; set; }
        public NormalOrNotEnum HB { get; set; }
        public DateTime Created { get; set; }
        public string Doctor { get; set; }
        public string RegisterBranchCode { get; set; }
        public DateTime Updated { get; set; }
        public ArchiveModel Archive { get; set; }
        public string SupplyNum { get; set; }
        public string PlasmaCard { get; set; }
        public string IdNum { get; set; }
        public System.DateTime DateCollected { get; set; }
        public Guid? RegistrationId { get; set; }
        public int DailyOrder { get; set; }
        public double? HBValue { set; get; }

    }
}
