/*
 * Groups nullable ids keyed by test item (HB, ALT, TP, PRO, HBsAg, HCVAb, HIVAb, Syphilis) under
 * an optional blood test result id and quick-check result id, with created, updated and creator
 * fields. A null id means nothing is linked for that item.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using System;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BloodTestConsumablesModel : ModelBase
    {
        public Guid? BloodTestResultId { set; get; }
        public Guid? QuickCheckResultId { set; get; }
        public Guid? HBId { set; get; }
        public Guid? ALTId { set; get; }
        public Guid? TPId { set; get; }
        public Guid? PROId { set; get; }
        public Guid? HBsAgId { set; get; }
        public Guid? HCVAbId { set; get; }
        public Guid? HIVAbId { set; get; }
        public Guid? SyphilisId { set; get; }
        public DateTime Created { set; get; }
        public DateTime Updated { set; get; }
        public string Creator { set; get; }
    }
}
