/*
 * Groups one registration with its blood test result, physical exam record and plasma record, each
 * taken from its own area's models, so they can be handled as one collecting record.
 */
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.PhysicalExamination.Models;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class CollectingRecordModel
    {
        public RegistrationModel Registration { get; set; }
        public BloodTestResultModel BloodTestResult { get; set; }
        public PhysicalExamRecordModel PhysicalExamRecord { get; set; }
        public PlasmaModel Plasma { get; set; }
    }
}
