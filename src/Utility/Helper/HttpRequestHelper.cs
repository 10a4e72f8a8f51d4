using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace CALNELIA.Utility.Helper
{
    /// <summary>
    /// Calls the outside systems over HTTP. A body that is not a string is sent as JSON; the answer's
    /// body comes back as text, also for an error status. No answer at all throws WebException.
    /// </summary>
    public static class HttpRequestHelper
    {
        public static string GetRequest(string url) => Send("GET", url, null, out _);

        public static string PostRequest(string url, object data) => Send("POST", url, data, out _);

        public static string PutRequest(string url, object data) => Send("PUT", url, data, out _);

        public static string DeleteRequest(string url, object data) => Send("DELETE", url, data, out _);

        public static string Send(string method, string url, object data, out HttpStatusCode status)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = 30000;
            if (data != null)
            {
                var body = Encoding.UTF8.GetBytes(data as string ?? JsonConvert.SerializeObject(data));
                request.ContentType = "application/json; charset=utf-8";
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                status = response.StatusCode;
                return reader.ReadToEnd();
            }
        }
    }
}
