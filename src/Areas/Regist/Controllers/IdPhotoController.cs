/*
 * Lists archived ID photos and replaces one by sending it to a remote storage service. Index pages
 * archives 24 at a time and shows any message left in TempData. The GET ImgResult only passes its
 * arguments to the edit view. The POST ImgResult uploads the Base64 image, saves the returned URL
 * in the archive when there is one, stores a success or failure message in TempData and redirects
 * to Index.
 */
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Controllers;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility.Helper;
using CALNELIA.Service;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public class IdPhotoController : RegistBaseController
    {
        public override string ViewPower => "ArchiveView";
        public ActionResult Index(QueryIdPhotoModel model)
        {
            // The page size is fixed here whatever the request carries, and the service reports
            // the full match count through total for paging.
            model.Limit = 24;
            int total = 0;
            var archives = ServiceManagerFactory.CreateArchiveService(UserGuid).GetAllIdPhoto(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.CardSn, model.Station);
            model.Total = total;
            ViewBag.Archives = archives;
            ViewBag.QueryModel = model;
            // The message is set by the POST ImgResult before its redirect, and TempData lets it
            // outlive that redirect.
            ViewBag.ErrorMsg = TempData.ContainsKey("Message") ? TempData["Message"] : string.Empty;
            return View();
        }

        public ActionResult ImgResult(string id, string name, string idPhoto)
        {
            ViewBag.IdNum = id;
            ViewBag.Name = name;
            ViewBag.IDPhoto = idPhoto;

            return View();
        }

        /// <summary>
        /// The request URL is the configured base URL, the "Base64" path and the configured token
        /// as a query parameter.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ImgResult(IdPhotoModel model)
        {

            // 构造完整的URL
            var url = ConfigHelper.GetStr("RequestStorage.BaseUrl", "") + "Base64" + "?token=" + ConfigHelper.GetStr("RequestStorage.Token", "");
            // 创建请求体数据
            var data = JsonConvert.SerializeObject(new
            {
                idNumber = model.IdNum,
                fileBase64 = model.IdPhotoBase64,
                env = ConfigHelper.CurrentEnv.ToLower().Equals("PROD".ToLower()) ? "" : ConfigHelper.CurrentEnv
            });
            // 使用自定义的 HTTP 请求帮助类发送 POST 请求
            var res = HttpRequestHelper.PostRequest(url, data);
            // A null reply or an empty Url both lead to the failure message, and nothing is saved.
            var resData = JsonConvert.DeserializeObject<ResultModel>(res);
            if (!string.IsNullOrEmpty(resData?.Url))
            {
                // A millisecond timestamp parameter is appended only when the URL has no query
                // string, because adding "?t=" to one that already does would give a second "?".
                var dto = new IdPhotoDTO()
                {
                    IdNum = model.IdNum,
                    IdPhotoBase64 = model.IdPhotoBase64,
                    IDPhoto = resData.Url.Contains("?") ? resData.Url : resData.Url + "?t=" + DateTime.Now.TotalMilliseconds()
                };
                ServiceManagerFactory.CreateArchiveService(UserGuid).UpdateImgPhoto(dto);
                TempData["Message"] = "更新成功";
            }
            else
            {
                TempData["Message"] = "更新失败";

            }
            return RedirectToAction("Index");
        }
    }
}
