namespace CALNELIA.Web.Models.Report
{
    /// <summary>One figure on the home dashboard: its label and the count its report query returns.</summary>
    public class DasbboardreportModel
    {
        public string Text { get; set; }
        public int Count { get; set; }
    }
}
