namespace CALNELIA.Web.Models
{
    /// <summary>The calling (queue number) system's answer: code "1" when done; message, e.g. the queue number.</summary>
    public class CallResultModel
    {
        public string code { get; set; }
        public string message { get; set; }
    }
}
