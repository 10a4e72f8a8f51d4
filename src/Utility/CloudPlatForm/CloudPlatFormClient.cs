using System;
using System.Net;
using CALNELIA.Utility.Exception;
using CALNELIA.Utility.Helper;
using Newtonsoft.Json;

namespace CALNELIA.Utility.CloudPlatForm
{
    /// <summary>Client of the cloud platform (setting CloudPlatform.BaseUrl) that every station reports its donors to.</summary>
    public static class CloudPlatFormClient
    {
        private class Answer
        {
            public bool Found { get; set; }
            public string Detail { get; set; }
        }

        private static string BaseUrl => ConfigHelper.GetStr("CloudPlatform.BaseUrl", "http://127.0.0.1:8070/cloud/");

        /// <summary>
        /// Whether the platform's list ("Archive": archives and applications, "BlackList": permanent
        /// refusals, "NewArchive": archives on the new platform) holds the ID number; detail is what
        /// the platform tells about it (the stations, or the archive id).
        /// </summary>
        public static bool Find(string list, string idNum, ref string detail)
        {
            string body;
            HttpStatusCode status;
            try
            {
                body = HttpRequestHelper.Send("GET", BaseUrl + list + "?idNum=" + Uri.EscapeDataString(idNum ?? "")
                    + "&token=" + Uri.EscapeDataString(ConfigHelper.CloudPlatformToken), null, out status);
            }
            catch (WebException ex)
            {
                throw new NetworkFailedError(ex.Message);
            }
            if (status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden) throw new AuthenticationFailedException(body);
            if ((int)status >= 500) throw new InternalServerError(body);
            var answer = JsonConvert.DeserializeObject<Answer>(body);
            detail = answer?.Detail ?? "";
            return answer?.Found == true;
        }
    }
}
