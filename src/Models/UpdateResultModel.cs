using System.Net;

namespace CALNELIA.Web.Models
{
    /// <summary>Result of an update made from a page script: a message and an HTTP status code.</summary>
    public class UpdateResultModel
    {
        public string Message { get; set; }
        public HttpStatusCode Status { get; set; }
    }
}
