/*
 * Pairs an archive with a blood test result so both travel together as one model.
 */
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Collecting.Models;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class ApplyArchiveModel
    {
        public ArchiveModel ArchiveModel { get; set; }

        public BloodTestResultModel BloodTestResultModel { get; set; }
    }
}
