namespace CALNELIA.Web.Areas.CanteenDiningManage.Models
{
    /// <summary>The powers the canteen pages are opened with.</summary>
    public static class ViewPower
    {
        public const string Canteen = "CanteenView";
    }
}
