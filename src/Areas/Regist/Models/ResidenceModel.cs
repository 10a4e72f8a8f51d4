using CALNELIA.Web.Models;
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Regist.Models
{
    /// <summary>
    /// Residence permit data attached to an archive.
    /// </summary>
    public class ResidenceModel : ModelBase
    {
        public ArchiveModel Archive { get; set; }

        /// <summary>
        /// 居留证件号码
        /// </summary>
        public string ResidencePermitNum { get; set; }
        /// <summary>
        /// 居住地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 居住市
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// 居住县
        /// </summary>
        public string County { get; set; }
        /// <summary>
        /// 居住镇
        /// </summary>
        public string Township { get; set; }
        /// <summary>
        /// 居住村
        /// </summary>
        public string Village { get; set; }
        /// <summary>
        /// 外国人居留证件正面照片
        /// </summary>
        public string ResidencePhoto { get; set; }
        /// <summary>
        /// 居留到期
        /// </summary>
        public DateTime ExpiredDate { get; set; }
        /// <summary>
        /// 身份证正面照片
        /// </summary>
        public string ResidenceFront { get; set; }
        /// <summary>
        /// 身份证背面照片
        /// </summary>
        public string ResidenceBack { get; set; }
        /// <summary>
        /// 签证机关
        /// </summary>
        public string AuthorityOrg { get; set; }
        public DateTime Created { get; set; }

        public DateTime DateCollected { get; set; }

        public string Creator { get; set; }

        public string CreatedOrgId { get; set; }

        public string CreatedOrg { get; set; }

        /// <summary>
        /// StatusEnum marks whether this residence record is available.
        /// </summary>
        public AvailableOrNotEnum StatusEnum { get; set; }
        public DateTime Updated { get; set; }
    }
}
