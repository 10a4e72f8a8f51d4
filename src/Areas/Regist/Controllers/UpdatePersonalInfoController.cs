/*
 * Lets staff look up an archive by ID number, edit its ID-card details, and replace its ID photo.
 * Index reads the archive and overlays the submitted fields for display only, without saving.
 * Save_Info writes the text fields through the archive service. Save_Photo uploads the image to a
 * storage endpoint set in configuration, saves the returned URL, and adds the previous photo to
 * the history of type 身份证重注入, which Index then lists. Both save actions write an operation-log
 * entry, report through TempData and redirect to Index.
 */
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Utility.Helper;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.PersonalInfo;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public class UpdatePersonalInfoController : RegistBaseController
    {
        public ActionResult Index(ArchiveModel model)
        {
            // A blank ID number skips the lookup, so the view gets the submitted model back with
            // no error message.
            if (!string.IsNullOrEmpty(model.PersonalInfo.IDNum))
            {
                try
                {
                    var service = ServiceManagerFactory.CreateArchiveService();
                    var archive = service.GetArchiveByIdNum(model.PersonalInfo.IDNum);
                    // The archive is captured for the view before the submitted values are copied
                    // onto it, so the view can show both the stored values and the edited ones.
                    ViewBag.Archive = ModelTransfer.ArchiveTransfer(archive);
                    archive.PersonalInfo.IDAddress = model.PersonalInfo.IDAddress.Trim();
                    archive.PersonalInfo.Birthday = model.PersonalInfo.Birthday;
                    archive.PersonalInfo.Gender = model.PersonalInfo.Gender;
                    archive.PersonalInfo.IdBeginDate = model.PersonalInfo.IdBeginDate;
                    archive.PersonalInfo.IDExpireDate = model.PersonalInfo.IDExpireDate;
                    archive.PersonalInfo.Name = model.PersonalInfo.Name.Trim();
                    archive.PersonalInfo.Race = model.PersonalInfo.Race;
                    archive.PersonalInfo.IDPhotoBase64 = model.PersonalInfo.IDPhotoBase64;
                    // The model is rebuilt from the merged archive, so it carries stored fields
                    // such as Id, which the photo-history query below needs.
                    model = ModelTransfer.ArchiveTransfer(archive);

                    var photos = ServiceManagerFactory.CreateRecentPhotoService(UserGuid).GetRecentPhotoList(null, model.Id, FaceRecordTypeEnum.身份证重注入);
                    var rp = photos.Select(x => ModelTransfer.RecentPhotoTransfer(x)).ToList();
                    ViewBag.HistoryPhoto = rp;
                }
                catch (ArchiveNotFoundException)
                {
                    ViewBag.ErrorMsg = "未找到该浆员档案信息";
                }
                catch (Exception e)
                {
                    ViewBag.ErrorMsg = "查询异常，请联系管理员";
                    Log.Error(e);
                }
            }

            return View(model);
        }

        [MultiButton("Info")]
        public ActionResult Save_Info(ArchiveModel model)
        {
            // Copies the editable fields onto the stored archive and saves them. The photo is left
            // out here because Save_Photo handles it.
            if (!string.IsNullOrEmpty(model.PersonalInfo.IDNum))
            {
                try
                {
                    var service = ServiceManagerFactory.CreateArchiveService();
                    var archive = service.GetArchiveByIdNum(model.PersonalInfo.IDNum);
                    archive.PersonalInfo.IDAddress = model.PersonalInfo.IDAddress.Trim();
                    archive.PersonalInfo.Birthday = model.PersonalInfo.Birthday;
                    archive.PersonalInfo.Gender = model.PersonalInfo.Gender;
                    archive.PersonalInfo.IDExpireDate = model.PersonalInfo.IDExpireDate;
                    archive.PersonalInfo.IDType = model.PersonalInfo.IDType;
                    archive.PersonalInfo.Name = model.PersonalInfo.Name.Trim();
                    archive.PersonalInfo.Race = model.PersonalInfo.Race;
                    archive.PersonalInfo.Organization = model.PersonalInfo.Organization;
                    archive.PersonalInfo.IdBeginDate = model.PersonalInfo.IdBeginDate;
                    // A false result only changes the message. The log entry below is still
                    // written.
                    var result = service.UpdatePersonalInfo(archive);
                    if (result)
                    {
                        TempData["Message"] = "更新身份证信息成功";
                    }
                    else
                    {
                        TempData["Message"] = "更新身份证信息失败";
                    }
                    // Logging has its own try, so a logging failure cannot replace the success or
                    // failure message that has already been set.
                    try
                    {
                        //操作日志记录
                        var logsrv = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                        //getDTO
                        var logEntry = logsrv.GetLogOptionDto(SysOptionLogTypeEnum.物料信息覆盖, false);
                        logEntry.LogContent = string.Format(
                                    "账号{0}在{1}更新了身份证基础信息，身份证信息【身份证：{2}，姓名：{3}，性别：{4}，民族：{5}，证件有效期：{6}至{7}，身份证地址：{8}】",
                                    User.UserName, DateTime.Now.ToString(), archive.PersonalInfo.IDNum,
                                    archive.PersonalInfo.Name, archive.PersonalInfo.Gender.ToDescription(),
                                   archive.PersonalInfo.Race, archive.PersonalInfo.IdBeginDate?.ToDateString("yyyy-MM-dd"), archive.PersonalInfo.IDExpireDate.ToDateString("yyyy-MM-dd"), archive.PersonalInfo.IDAddress);
                        logsrv.CreateSysOptionLog(logEntry);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("记录登记操作日志失败:" + ex.Message);
                    }
                }
                catch (ArchiveNotFoundException)
                {
                    TempData["Message"] = "未找到该浆员档案信息";
                }
                catch (Exception e)
                {
                    TempData["Message"] = "更新异常，请联系管理员";
                    Log.Error(e);
                }
            }

            return RedirectToAction("Index");
        }

        [MultiButton("Photo")]
        public ActionResult Save_Photo(ArchiveModel model)
        {
            if (!string.IsNullOrEmpty(model.PersonalInfo.IDNum))
            {
                try
                {
                    var service = ServiceManagerFactory.CreateArchiveService();
                    // The archive is read before the upload, so its photo fields still hold the
                    // previous image when the history record is built below.
                    var archive = service.GetArchiveByIdNum(model.PersonalInfo.IDNum);
                    var information = new IdPhotoModel
                    {
                        IdNum = model.PersonalInfo.IDNum,
                        IdPhotoBase64 = model.PersonalInfo.IDPhotoBase64
                    };
                    var result = UpdateIDPicture(information);
                    // Treats a null response or an empty Url as failure and returns early, so no
                    // history record or log entry is written.
                    if (string.IsNullOrEmpty(result?.Url))
                    {
                        TempData["Message"] = "更新证件照片失败";
                        return RedirectToAction("Index");
                    }

                    // Keeps the replaced photo as a 身份证重注入 history record, which Index lists
                    // through GetRecentPhotoList.
                    RecentPhotoDTO recentPhoto = new RecentPhotoDTO
                    {
                        IDPhotoBase64 = archive.PersonalInfo.IDPhotoBase64,
                        IDPhoto = archive.PersonalInfo.IDPhoto,
                        ArchiveId = archive.Id,
                        Created = DateTime.Now,
                        Creator = UserGuid,
                        Type = FaceRecordTypeEnum.身份证重注入
                    };
                    ServiceManagerFactory.CreateRecentPhotoService(UserGuid).CreateRecentPhoto(recentPhoto);
                    try
                    {
                        //操作日志记录
                        var logsrv = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                        //getDTO
                        var logEntry = logsrv.GetLogOptionDto(SysOptionLogTypeEnum.物料信息覆盖, false);
                        logEntry.LogContent = string.Format(
                                    "账号{0}在{1}更新了身份证证件照片，身份证信息【身份证：{2}，姓名：{3}，性别：{4}，民族：{5}，证件有效期：{6}至{7}，身份证地址：{8}】",
                                    User.UserName, DateTime.Now.ToString(), archive.PersonalInfo.IDNum,
                                    archive.PersonalInfo.Name, archive.PersonalInfo.Gender.ToDescription(),
                                   archive.PersonalInfo.Race, archive.PersonalInfo.IdBeginDate?.ToDateString("yyyy-MM-dd"), archive.PersonalInfo.IDExpireDate.ToDateString("yyyy-MM-dd"), archive.PersonalInfo.IDAddress);
                        logsrv.CreateSysOptionLog(logEntry);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("记录登记操作日志失败:" + ex.Message);
                    }
                    TempData["Message"] = "更新证件照片成功";
                }
                catch (ArchiveNotFoundException)
                {
                    TempData["Message"] = "未找到该浆员档案信息";
                }
                catch (Exception e)
                {
                    TempData["Message"] = "更新异常，请联系管理员";
                    Log.Error(e);
                }
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Posts the Base64 image to the storage service and returns its parsed reply. Only when
        /// the reply has a Url is the archive photo updated, so callers check Url to decide
        /// success.
        /// </summary>
        private ResultModel UpdateIDPicture(IdPhotoModel model)
        {
            // The URL is the configured base URL followed by Base64 and the configured token as a
            // query parameter.
            var url = $"{ConfigHelper.GetStr("RequestStorage.BaseUrl", "")}Base64?token={ConfigHelper.GetStr("RequestStorage.Token", "")}";
            var parameter = JsonConvert.SerializeObject(new
            {
                Idnum = model.IdNum,
                base64 = model.IdPhotoBase64,
                BatchId = ConfigHelper.CurrentEnv.ToLower().Equals("PROD".ToLower()) ? "" : ConfigHelper.CurrentEnv
            });
            var result = HttpRequestHelper.PostRequest(url, parameter);
            var model1 = JsonConvert.DeserializeObject<ResultModel>(result);
            if (!string.IsNullOrEmpty(model1?.Url))
            {
                var dto = new IdPhotoDTO
                {
                    IdNum = model.IdNum,
                    IdPhotoBase64 = model.IdPhotoBase64,
                    IDPhoto = model1.Url.Contains("?") ? model1.Url : model1.Url + "?t=" + DateTime.Now.TotalMilliseconds()
                };

                var service = ServiceManagerFactory.CreateArchiveService(UserGuid);
                service.UpdateImgPhoto(dto);
                return model1;
            }
            // The same reply is returned on both paths, so a null or Url-less reply reaches the
            // caller as is.
            return model1;
        }

        public override string ViewPower => "PersonalInfoUpdate";


        [HttpPost]
        public ActionResult GetArchiveInfo(string IDNum)
        {
            // Returns the archive DTO as JSON. ArchiveNotFoundException is not caught here.
            var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(IDNum);
            return Json(archive);
        }
    }
}
