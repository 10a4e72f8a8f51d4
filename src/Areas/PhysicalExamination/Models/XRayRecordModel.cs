/*
 * Holds one X-ray check with the same fields as ElectrocardiogramModel plus two more image URLs.
 * The two classes share no base beyond ModelBase, so a field added to one must be added to the
 * other by hand if they are to stay alike.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class XRayRecordModel : ModelBase
    {
        public ArchiveModel Archive { get; set; }
        public DateTime CheckDate { get; set; }
        public DateTime Created { get; set; }
        public string Doctor { get; set; }
        public string Content { get; set; }
        public string Diagnose { get; set; }
        public PhysicalExamResultEnum Result { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        public DateTime ExpireDate { get; set; }
        public string Status { get; set; }
        public string ExamineOrgId { get; set; }
        public string ExamineOrg { get; set; }
        public DateTime Updated { get; set; }
        public string Quote { get; set; }
        public string ImageUrl { get; set; }
        public bool Used { get; set; }
        public Guid RegistrationId { get; set; }
        public string Creator { get; set; }
        public string RejectReason { get; set; }
        /// <summary>
        /// A further image URL beside ImageUrl and ImageUrlb; all three are plain strings that stay
        /// null until set.
        /// </summary>
        public string ImageUrla { get; set; }
        public string ImageUrlb { get; set; }
        /// <summary>
        /// Starts false for each new instance.
        /// </summary>
        public bool CanModify { get; set; } = false;
    }
}
