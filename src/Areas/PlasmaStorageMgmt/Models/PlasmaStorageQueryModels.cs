using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Models
{
    /// <summary>The box list's query: a bag's supply number, a box number, whether only boxes with untested bags show.</summary>
    public class PackageQueryModel : BaseQueryModel
    {
        public string PlasmaSupplySn { get; set; }
        public string BoxNo { get; set; }
        public int? PackageUnCheckValue { get; set; }
        public string IsRevisit { get; set; }
        public bool showPackageType { get; set; }
        public bool ShowPrintBoxLabel { get; set; }
    }

    public class QuickFreezeQueryModel : BaseQueryModel
    {
        public string CrteriaStr { get; set; }
    }
}
