using CALNELIA.Utility.Helper;
using Newtonsoft.Json.Linq;

namespace CALNELIA.Utility.CallQueue
{
    /// <summary>Client of the calling (queue number) system (setting Calling.BaseUrl).</summary>
    public class CallQueueService
    {
        /// <summary>How many donors wait in the queue; null when the system does not answer it.</summary>
        public int? GetClientQueueNumber(string queue)
        {
            var answer = JObject.Parse(HttpRequestHelper.PostRequest(ConfigHelper.CallingBaseUrl + "queue/Waiting", new { Queue = queue, Token = ConfigHelper.CallingToken }));
            return (string)answer["code"] == "1" && int.TryParse((string)answer["message"], out var number) ? number : (int?)null;
        }
    }
}
