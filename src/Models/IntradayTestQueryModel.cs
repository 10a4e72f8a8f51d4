namespace CALNELIA.Web.Models
{
    /// <summary>Today's tests: the samples by supply or sample number and type.</summary>
    public class IntradayTestQueryModel : SupplySnQueryModel
    {
        public string SampleNum { get; set; }
        public int? SampleType { get; set; }
    }
}
