namespace CALNELIA.Web.Models
{
    /// <summary>Query of blood samples to receive: by supply number, sample number and sample type.</summary>
    public class BloodSampleReceiveQueryModel : SupplySnQueryModel
    {
        public BloodSampleReceiveQueryModel()
        {
            ShowSampleType = true;
            CrteriaTitle = "身份证/档案号/姓名";
            CrteriaPlaceHolder = "身份证/档案号/姓名";
        }

        public string SampleNum { get; set; }

        /// <summary>A SampleTypeEnum value; null for every type.</summary>
        public int? SampleType { get; set; }
    }

    /// <summary>Query of blood samples; IsRevisit "1" lists the revisit samples only.</summary>
    public class BloodSampleQueryModel : BloodSampleReceiveQueryModel
    {
        public string IsRevisit { get; set; }
    }
}
