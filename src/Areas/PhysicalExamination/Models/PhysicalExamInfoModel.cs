/*
 * Builds physical exam view data by inheritance: this level adds the current registration and
 * limits, and the edit model adds the current record.
 */
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class PhysicalExamInfoModel:PhysicalExamBasicInfoModel
    {
        public RegistrationModel CurrentRegistration { get; set; }
        public PhysicalExamLimitInfoModel Limits { get; set; }
    }

    public class PhysicalExamInfoEditModel : PhysicalExamInfoModel
    {
        public PhysicalExamRecordModel CurrentRecord { get; set; }
    }
}
