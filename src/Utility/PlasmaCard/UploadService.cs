/*
 * Fetches and stores one Base64 picture per ID number through an HTTP JSON service whose base
 * address comes from configuration, with a local default. Both calls read the reply into the
 * private Answer shape and trust only its Success flag; a reply that is not JSON makes the
 * deserializer throw.
 */
using System;
using CALNELIA.Utility.Helper;
using Newtonsoft.Json;

namespace CALNELIA.Utility.PlasmaCard
{
    /// <summary>Client of the plasma-card picture service (setting PlasmaCardPic.BaseUrl): one picture (Base64) per ID number.</summary>
    public class UploadService
    {
        private class Answer
        {
            public bool Success { get; set; }
            public string Base64 { get; set; }
        }

        private static string BaseUrl => ConfigHelper.GetStr("PlasmaCardPic.BaseUrl", "http://127.0.0.1:8070/plasmacard/");

        /// <summary>The card picture, null when none.</summary>
        public string GetPlasmaPic(string idNum)
        {
            // A null ID is sent as an empty value, and escaping keeps characters such as & or
            // spaces from breaking the query string.
            var answer = JsonConvert.DeserializeObject<Answer>(HttpRequestHelper.GetRequest(BaseUrl + "GetPlasmaPic?idNum=" + Uri.EscapeDataString(idNum ?? "")));
            return answer?.Success == true ? answer.Base64 : null;
        }

        public bool InsertPlasmaPic(string idNum, string base64)
        {
            var answer = JsonConvert.DeserializeObject<Answer>(HttpRequestHelper.PostRequest(BaseUrl + "InsertPlasmaPic", new { IdNum = idNum, Base64 = base64 }));
            return answer?.Success == true;
        }
    }
}
