using System;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Helper;
using Newtonsoft.Json;

namespace CALNELIA.Utility.Face
{
    /// <summary>Client of the face-picture service (setting Face.BaseUrl): pictures (Base64) by ID number and type.</summary>
    public class FaceService
    {
        private class Answer
        {
            public bool Success { get; set; }
            public string Path { get; set; }
            public string Base64 { get; set; }
        }

        private static string BaseUrl => ConfigHelper.GetStr("Face.BaseUrl", "http://127.0.0.1:8070/face/");

        /// <summary>Stores the picture; path is where the service keeps it.</summary>
        public bool InsertPic(string idNum, FacePictureTypeEnum type, string base64, out string path)
        {
            var answer = JsonConvert.DeserializeObject<Answer>(HttpRequestHelper.PostRequest(BaseUrl + "InsertPic",
                new { IdNum = idNum, Type = (int)type, Base64 = base64 }));
            path = answer?.Path ?? "";
            return answer?.Success == true;
        }

        /// <summary>The latest picture of the type (taken on that day when a date is given), null when none.</summary>
        public string GetPictureByCondition(string idNum, DateTime? date = null, FacePictureTypeEnum type = FacePictureTypeEnum.Face) =>
            Find(idNum, date, type)?.Base64;

        /// <summary>Where the service keeps that picture, null when none.</summary>
        public string GetPictureByConditionUrl(string idNum, DateTime? date = null, FacePictureTypeEnum type = FacePictureTypeEnum.Face) =>
            Find(idNum, date, type)?.Path;

        private static Answer Find(string idNum, DateTime? date, FacePictureTypeEnum type)
        {
            var url = BaseUrl + "GetPicture?idNum=" + Uri.EscapeDataString(idNum ?? "") + "&type=" + (int)type
                      + (date.HasValue ? "&date=" + date.Value.ToString("yyyy-MM-dd") : "");
            var answer = JsonConvert.DeserializeObject<Answer>(HttpRequestHelper.GetRequest(url));
            return answer?.Success == true ? answer : null;
        }
    }
}
