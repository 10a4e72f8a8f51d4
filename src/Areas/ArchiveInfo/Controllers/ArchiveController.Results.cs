using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.ArchiveInfo.Controllers
{
    /// <summary>How the archive history shows a test's results.</summary>
    public partial class ArchiveController
    {
        /// <summary>阴性/阳性; empty when the result did not come.</summary>
        private static string Getextraresultinterface(ExtraResultInterfaceEnum? result) => result.ToDescription();

        /// <summary>The test's own HBsAg item (阴性/阳性/弱阳性).</summary>
        private static string GetHbsag(BloodTestResultDTO test) => test.HBsAg.ToDescription();

        /// <summary>The test's own syphilis item (阴性/阳性/弱阳性).</summary>
        private static string GetSyphilis(BloodTestResultDTO test) => test.Syphilis.ToDescription();
    }
}
