using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Models
{
    /// <summary>Base of the API request models: the calling user's name.</summary>
    public class APIBaseModel
    {
        public string UserName { get; set; }
    }

    /// <summary>A blood sample asked for by the microplate reader, by supply number and test type.</summary>
    public class MicroplateBloodSampleModel : APIBaseModel
    {
        public string SupplyNum { get; set; }
        public SampleTestTypeEnum SampleTestType { get; set; }
    }
}
