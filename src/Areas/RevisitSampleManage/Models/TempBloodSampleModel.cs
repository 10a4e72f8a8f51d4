/*
 * View model for a temporary blood sample record. It pairs the sample's key and temporary supply
 * number with its archive id and the creation and update audit fields. SampleId is nullable while
 * ArchiveId is not. Sample and Archive hold nested models alongside those raw ids.
 */
using System;
using System.Web;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.RevisitSampleManage.Models
{
    public class TempBloodSampleModel : ModelBase
    {
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// 主键
        /// </summary>
        public Guid? SampleId { get; set; }

        /// <summary>
        /// 临时采浆证号
        /// </summary>
        public String TempSupplyNum { get; set; }

        /// <summary>
        /// 记录创建时间
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// 记录创建人
        /// </summary>
        public Guid Creator { get; set; }

        /// <summary>
        /// 记录修改时间
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// 记录修改人
        /// </summary>
        public Guid Updater { get; set; }

        public BloodSampleModel Sample { get; set; }
        public ArchiveModel Archive { get; set; }
    }
}
