/*
 * Serves an MVC page for looking up a person's archive and uploading a recent photo for it. Create
 * resolves the archive from an ID number or a card number, widens the date range on a new search,
 * and pages through Normal-type photos, twelve per page. Save posts the Base64 image to a storage
 * endpoint, records the returned URL through the recent-photo service, and redirects back to
 * Create with only the ID number. The outcome of Save reaches Create through TempData.
 * GetLastPhoto returns the newest photo as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Helper;
using CALNELIA.Web.Areas.Regist.Controllers;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using Newtonsoft.Json;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public class RecentPhotoController : RegistBaseController
    {
        /// <summary>
        /// 获取模块权限编码
        /// </summary>
        public override string ViewPower
        {
            get
            {
                // Permission code checked for this module.
                return "RecentPhotoView";
            }
        }

        public ActionResult Index()
        {
            return RedirectToAction("Create");
        }

        public ActionResult Create(RecentPhotoModel recentPhoto)
        {
            // Archive starts as an empty model so that setting ShowReturn below still works when
            // no archive is found.
            recentPhoto.Type = FaceRecordTypeEnum.Normal;
            recentPhoto.Archive = new ArchiveModel();
            int total = 0;
            try
            {
                ArchiveDTO archiveDTO = null;
                // The ID number wins; the card number is used only when the ID number is blank.
                if (!string.IsNullOrWhiteSpace(recentPhoto.IdNum) && !string.IsNullOrWhiteSpace(recentPhoto.IdNum.Trim()))
                {
                    archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(recentPhoto.IdNum.Trim());
                }
                else if (!string.IsNullOrWhiteSpace(recentPhoto.PlasmaCard) && !string.IsNullOrWhiteSpace(recentPhoto.PlasmaCard.Trim()))
                {
                    archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(recentPhoto.PlasmaCard.Trim());
                }
                if (archiveDTO != null)
                {
                    recentPhoto.Archive = ModelTransfer.ArchiveTransfer(archiveDTO);
                    ViewBag.IdNum = recentPhoto.IdNum;
                    ViewBag.PlasmaCard = recentPhoto.PlasmaCard;
                    recentPhoto.ArchiveId = archiveDTO.Id;
                }
                // A search key that differs from the remembered Pre values marks a new search, so
                // From moves back six months. A From on the 15th of a month becomes the 15th six
                // months earlier. Later paging requests carry matching Pre values and keep the
                // range unchanged.
                if (recentPhoto.IdNum != recentPhoto.PreIdNum || recentPhoto.PlasmaCard != recentPhoto.PrePlasmaCard)
                {
                    recentPhoto.From = recentPhoto.From.AddMonths(-6);
                    recentPhoto.PreIdNum = recentPhoto.IdNum;
                    recentPhoto.PrePlasmaCard = recentPhoto.PlasmaCard;
                }
            }
            catch (Exception)
            {
                // Any failure in the lookup is replaced by a generic message saying the person's
                // information could not be retrieved.
                throw new Exception("未获取到浆员信息");
            }
            recentPhoto.Archive.ShowReturn = false;
            recentPhoto.Limit = 12;
            // ArchiveId stays Guid.Empty when no archive matched. The total count for paging comes
            // back through the ref argument.
            IList<RecentPhotoDTO> recentPhotos = Service.ServiceManagerFactory.CreateRecentPhotoService(UserGuid)
                                                                             .GetAllRecentPhoto(recentPhoto.Crteria,
                                                                                                recentPhoto.From, recentPhoto.To,
                                                                                                recentPhoto.Offset, recentPhoto.Limit,
                                                                                                ref total, recentPhoto.ArchiveId,
                                                                                                FaceRecordTypeEnum.Normal);
            if (recentPhoto.ArchiveId != Guid.Empty)
            {
                RecentPhotoDTO dto = new RecentPhotoDTO() { ArchiveId = recentPhoto.ArchiveId };
                // The null-conditional leaves IDPhoto null when there is no previous photo.
                ViewBag.IDPhoto = Service.ServiceManagerFactory.CreateRecentPhotoService(UserGuid).GetLastPhoto(dto)?.IDPhoto;
            }
            recentPhoto.Total = total;
            ViewBag.Archives = recentPhotos;
            ViewBag.QueryModel = recentPhoto;
            // Shows the upload result set by Save, which survives the redirect in TempData.
            ViewBag.ErrorMsg = TempData.ContainsKey("Message") ? TempData["Message"] : string.Empty;
            return View("Create", recentPhoto);
        }

        /// <summary>
        /// 保存照片
        /// </summary>
        /// <param name="recentPhotoModel"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Save(RecentPhotoModel recentPhotoModel)
        {
            // With station code S1 and ID number 123, the name is S1_123_ followed by the
            // timestamp to the second, then _8.
            string fileName = string.Format("{0}_{1}_{2}_{3}", ConfigHelper.StationCode, recentPhotoModel.IdNum, DateTime.Now.ToString("yyMMddHHmmss"), 8);
            // Missing config keys become empty strings, so the URL then starts at Base64.
            var url = $@"{ConfigHelper.GetStr("RequestStorage.BaseUrl", "")}Base64?token={ConfigHelper.GetStr("RequestStorage.Token", "")}";
            string json = JsonConvert.SerializeObject(new
            {
                fileName = fileName,
                base64Str = recentPhotoModel.IDPhotoBase64
            });
            var ret = HttpRequestHelper.PostRequest(url, json);
            ResultModel resultModel = JsonConvert.DeserializeObject<ResultModel>(ret);
            // A null response or an empty Url takes the failure branch, and nothing is stored.
            if (!string.IsNullOrEmpty(resultModel?.Url))
            {
                // If the returned URL has no query string, a "t" parameter built from the current
                // time is appended, so each saved URL differs.
                RecentPhotoDTO dto = new RecentPhotoDTO()
                {
                    IDPhotoBase64 = recentPhotoModel.IDPhotoBase64,
                    IDPhoto = resultModel.Url.Contains("?") ? resultModel.Url : resultModel.Url + "?t=" + DateTime.Now.TotalMilliseconds(),
                    ArchiveId = recentPhotoModel.ArchiveId,
                    Created = DateTime.Now,
                    Creator = UserGuid,
                    Type = recentPhotoModel.Type
                };
                ServiceManagerFactory.CreateRecentPhotoService(UserGuid).CreateRecentPhoto(dto);
                TempData["Message"] = "上传成功";
            }
            else
            {
                TempData["Message"] = "上传失败";
            }
            // Only the ID number is passed. Its Pre value is then empty, so Create treats the
            // redirect as a new search.
            return RedirectToAction("Create", new RecentPhotoModel() { IdNum = recentPhotoModel.IdNum });
        }

        public ActionResult GetLastPhoto(RecentPhotoDTO dto)
        {
            var ret = ServiceManagerFactory.CreateRecentPhotoService(UserGuid).GetLastPhoto(dto);
            // GET is allowed so the photo can be fetched directly.
            return Json(ret, JsonRequestBehavior.AllowGet);
        }
    }
}
