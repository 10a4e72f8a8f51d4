/*
 * Pairs an archive with a physical exam record named as the last one.
 */
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class PhysicalExamBasicInfoModel
    {
        public PhysicalExamRecordModel LastRecord { get; set; }
        public ArchiveModel Archive { get; set; }
    }
}
