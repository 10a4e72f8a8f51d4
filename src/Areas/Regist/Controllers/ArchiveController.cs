/*
 * Serves the pages and JSON endpoints for a plasma station's donor archives. These cover listing,
 * viewing, creating and editing archives, and attaching residence permits, fingerprints, face
 * pictures and plasma card images. Each action builds its services from ServiceManagerFactory with
 * the current UserGuid, converts DTOs to view models through ModelTransfer, and hands extra data
 * to views through ViewBag or TempData. Creation runs in a fixed order: age checks, cloud platform
 * archive and blacklist checks, ID photo upload, optional face picture, archive insert, operation
 * log. It then redirects to Residence, Info or Finger. Page actions look archives up by ID number
 * string through GetArchiveByIdNum, while the plasma status endpoints take the archive Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.Ajax.Utilities;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.CloudPlatForm;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Utility.Face;
using CALNELIA.Utility.Helper;
using CALNELIA.Utility.PlasmaCard;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Infrastructure;
using CALNELIA.Web.Models;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.Message;
using Newtonsoft.Json;
using Color = System.Drawing.Color;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public class ArchiveController : RegistBaseController
    {
        public override string ViewPower => "ArchiveView";

        public ActionResult Index(QueryArchiveModel model)
        {
            Log.Info("Start getting Archives.");

            var total = 0;

            // Each filter stays null unless the query supplied a value, so an absent filter
            // reaches GetAllArchives as null. The raw integers are cast with plain C# casts, which
            // do not check that the number matches a defined enum member.
            var areaType = (AreaTypeEnum?) null;
            if(model.AreaTypeValue.HasValue)
            {
                areaType = (AreaTypeEnum) model.AreaTypeValue.Value;
            }

            var plasmaType = (PlasmaStatusEnum?)null;
            if (model.PlasmaStatusValue.HasValue)
            {
                plasmaType = (PlasmaStatusEnum)model.PlasmaStatusValue.Value;
            }

            var archiveStatus = (ArchiveStatusEnum?)null;
            if (model.ArchiveStatusValue.HasValue)
            {
                archiveStatus = (ArchiveStatusEnum?)model.ArchiveStatusValue.Value;
            }

            // Returns only the page picked by Offset and Limit, and reports the full match count
            // through total. That count is written to model.Total so the view receives it together
            // with the one transferred page.
            var archiveDtos = ServiceManagerFactory.CreateArchiveService(UserGuid).GetAllArchives(archiveStatus, plasmaType, areaType, model.Crteria, model.From, model.To, 
                model.Offset, model.Limit, out total, model.CardSn,model.Station);

            var archives = new List<ArchiveModel>();

            foreach (var archiveDto in archiveDtos)
            {
                var model2 = ModelTransfer.ArchiveTransfer(archiveDto);
                archives.Add(model2);
            }

            model.Total = total;

            ViewBag.Archives = archives;
            ViewBag.QueryModel = model;

            Log.Info("Finish getting Archives.");

            return View();
        }

        public ActionResult Info(string id)
        {
            try
            {
                // The flag is set before the lookup. If GetArchiveByIdNum throws
                // ArchiveNotFoundException, the catch resets it and renders the same Archive view
                // with an empty model and a not-found message.
                ViewBag.IsArchiveInfo = true;
                ArchiveDTO archiveDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);
                var model = ModelTransfer.ArchiveTransfer(archiveDto);
                return View("Archive", model);
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.IsArchiveInfo = false;
                ViewBag.ErrorMsg = "没有找到相关档案。";
                return View("Archive", new ArchiveModel());
            }
        }

        public ActionResult Edit(string id)
        {
            try
            {
                // Loads the collecting-area names and their black-word list from configuration,
                // the same two lists Create (GET) loads for the shared Archive view.
                var configurations =
                    ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup(
                        ConfigurationGroupEnum.CollectArea.ToString());
                ViewBag.CollectingAreas = configurations.Select(c => c.Value).ToList();
				
				var blackwordconfigurations =
                    ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup(
                        ConfigurationGroupEnum.CollectAreaBlackWords.ToString());
                ViewBag.CollectingAreaBlackWords = blackwordconfigurations.Select(c => c.Value).ToList();

                ViewBag.IsArchiveEdit = true;
                // ID number editing is offered only when the CanUpdateIdNum setting is on and the
                // archive is still in New status; otherwise ViewBag.CanUpdateIdNum stays unset.
                var switch1 = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(
                    SettingKeyEnum.CanUpdateIdNum);
                var archiveDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);
                if (switch1 && archiveDto.ArchiveStatus == ArchiveStatusEnum.New)
                {
                    ViewBag.CanUpdateIdNum = true;
                }

                var model = ModelTransfer.ArchiveTransfer(archiveDto);

                // Set from the DTO after the transfer, so the edit view receives the stored base64
                // ID photo whatever ArchiveTransfer puts in that field.
                model.PersonalInfo.IDPhotoBase64 = archiveDto.PersonalInfo.IDPhotoBase64;

                return View("Archive", model);
            }
            catch (ArchiveNotFoundException)
            {
                // Only a missing archive is handled here; a failure in the configuration or
                // setting lookups above is not caught by this action.
                ViewBag.IsArchiveEdit = false;
                ViewBag.ErrorMsg = "没有找到相关档案。";
                return View("Archive", new ArchiveModel());
            }
        }

        public ActionResult Create()
        {
            var configurations =
                ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup(
                    ConfigurationGroupEnum.CollectArea.ToString());
            ViewBag.CollectingAreas = configurations.Select(c => c.Value).ToList();

            var configurationsBlack =
                ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup(
                    ConfigurationGroupEnum.CollectAreaBlackWords.ToString());
            ViewBag.CollectingAreaBlackWords = configurationsBlack.Select(c => c.Value).ToList();

            // Info, Edit and Create all render the one Archive view. Info and Edit tell it apart
            // by setting IsArchiveInfo or IsArchiveEdit, while Create leaves both unset and starts
            // from an empty model.
            return View("Archive", new ArchiveModel());
        }

        [HttpPost]
        public ActionResult Create(ArchiveModel model)
        {
            // Any posted plasma type is discarded, so every new archive starts with type 0.
            model.PlasmaType = 0;

            // Filled by the cloud platform checks with text about the existing archive or
            // blacklist entry, which is appended to the error message shown to the operator.
            var archiveDB = string.Empty;
            var blankListDB = string.Empty;

            var now = DateTime.Now;

            var configService = ServiceManagerFactory.CreateSettingService(UserGuid);
            var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);

            // Allowed age range from settings. The check below accepts minAge <= Age < maxAge, so
            // with 18 and 55 an age of 18 passes and 55 is rejected.
            var minAge = configService.GetIntValue(SettingKeyEnum.CanCollectPlasmaMinAge.ToString());
            var maxAge = configService.GetIntValue(SettingKeyEnum.CanCollectPlasmaMaxAge.ToString());

            model.Trim();
            // Separate year, month and day differences between today and the birthday. All three
            // are 18, 0 and 0 only on the exact eighteenth birthday; a birthday one day earlier
            // gives a day difference of 1 and is not caught by the first check.
            var nowAgeYear = DateTime.Now.Year - model.PersonalInfo.Birthday.Year;
            var nowAgeMonth = DateTime.Now.Month - model.PersonalInfo.Birthday.Month;
            var nowAgeDay = DateTime.Now.Day - model.PersonalInfo.Birthday.Day;
            
            //切换年龄后台验证
            if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsNotArchiveBefore18thBirthday) && nowAgeYear == 18 && nowAgeMonth == 0 && nowAgeDay == 0)
            {
                // Reached only when the IsNotArchiveBefore18thBirthday setting is on and today is
                // the eighteenth birthday. The else-if range check below is then skipped because
                // this branch returns first.
                ViewBag.ErrorMsg = "该献浆人员今日刚满十八周岁，暂不符献浆条件，请次日再来。";
                return View("Archive", model);
            }
            else if (model.PersonalInfo.Age < minAge || model.PersonalInfo.Age >= maxAge)
            {
                // The range is tested on the model's Age field, not on the birthday differences
                // computed above.
                ViewBag.ErrorMsg = "年龄超过限制(献浆人员年龄需要大于" + minAge + "岁,小于" + maxAge + "岁)，无法创建档案。";
                return View("Archive", model);
            }

            try
            {
                // Both lookups go to the cloud platform. An existing archive or application is
                // checked before the blacklist, and either match returns the form with the posted
                // model intact.
                if (archiveService.HasArchiveInCloudPlatform(model.PersonalInfo.IDNum, ref archiveDB))
                {
                    ViewBag.ErrorMsg = "该用户已经在本浆站或其他浆站建立档案或者提交了浆员申请:" + archiveDB;
                    return View("Archive", model);
                }
                if (archiveService.IsInBlackList(model.PersonalInfo.IDNum, ref blankListDB))
                {
                    ViewBag.ErrorMsg = "该浆员已经被本浆站或其他浆站永拒：" + blankListDB;
                    return View("Archive", model);
                }
            }
            catch (InternalServerError)
            {
                // Platform failures are mapped to specific messages, and the final catch logs
                // anything else. In every case the action returns before anything is uploaded or
                // created.
                ViewBag.ErrorMsg = "平台端请求错误，请稍候尝试或者联系管理员。";
                return View("Archive", model);
            }
            catch (AuthenticationFailedException)
            {
                ViewBag.ErrorMsg = "该系统无权限访问平台端数据，请联系管理员。";
                return View("Archive", model);
            }
            catch (NetworkFailedError)
            {
                ViewBag.ErrorMsg = "无法连接平台端系统，请稍候尝试或者联系管理员。";
                return View("Archive", model);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                ViewBag.ErrorMsg = "平台端校验异常，请稍候尝试或者联系管理员。";
                return View("Archive", model);
            }
            // model2 is the posted personal info; the photo upload and the PersonalInfoDTO below
            // both read from it.
            var model2 = model.PersonalInfo;
            // 如果身份证存在，保存到文件服务器
            var imageUrl = string.Empty;
            if (!string.IsNullOrEmpty(model.PersonalInfo.IDPhoto))
            {
                // Posts the base64 ID photo with the ID number as JSON to the storage service.
                // SaveEnv is empty when the current environment equals PROD in any letter case,
                // and the environment name otherwise.
                var result = HttpRequestHelper.PostRequest(
                    ConfigHelper.GetStr("RequestStorage.BaseUrl", "") + "Base64?token=" + 
                    ConfigHelper.GetStr("RequestStorage.Token", ""),
                    JsonConvert.SerializeObject(new
                    {
                        IdNumber = model2.IDNum,
                        Data = model2.IDPhoto,
                        SaveEnv = ConfigHelper.CurrentEnv.ToLower().Equals("PROD".ToLower())?"":ConfigHelper.CurrentEnv
                    })
                );
                // A null response or one without a Url leaves imageUrl empty. The archive then
                // gets /Content/default.jpg and an empty base64 copy. A failing request or an
                // unparsable body is not caught here.
                var deserializeObject = JsonConvert.DeserializeObject<ResultModel>(result);
                if (!string.IsNullOrEmpty(deserializeObject?.Url))
                {
                    imageUrl = deserializeObject?.Url;
                }
            }

            // New archives start with New archive and plasma status, zero Times and PreTimes, not
            // regular, and the operator's department as branch. An empty phone number is stored as
            // "无", and an empty job as an empty string.
            var archiveDto = new ArchiveDTO
            {
                ArchiveStatus = ArchiveStatusEnum.New,
                AreaType = model.AreaType,
                BloodType = model.BloodType,
                DateCollected = DateTime.Now,
                Created = DateTime.Now,
                Creator = model.Creator,
                IsRegular = false,
                Job = string.IsNullOrEmpty(model.Job) ? string.Empty : model.Job,
                Maintainer = model.Maintainer,
                SecondMaintainer = model.SecondMaintainer,
                MobilePhone = string.IsNullOrEmpty(model.MobilePhone) ? "无" : model.MobilePhone,
                Phone = string.IsNullOrEmpty(model.Phone) ? "无" : model.Phone,
                PlasmaType = model.PlasmaType,
                Times = 0,
                PreTimes = 0,
                PlasmaStatus = PlasmaStatusEnum.New,
                Updated = now,
                Remark = model.Remark,
                Branch = User.User.DeptName,
                BranchCode = User.User.DeptCode,
                TransportFee = model.TransportFee,
                AssociatedName = model.AssociatedName,
                CardStatus = model.CardStatus
            };

            // A region that trims to empty is stored as null; a null region leaves the DTO field
            // unset.
            if (model.ReactionBelongRangeRegion != null)
            {
                archiveDto.ReactionBelongRangeRegion = string.IsNullOrEmpty(model.ReactionBelongRangeRegion.Trim()) ? null : model.ReactionBelongRangeRegion.Trim();
            }

            // IDPhoto holds the storage URL when the upload returned one, and the base64 copy is
            // kept only in that case.
            archiveDto.PersonalInfo = new PersonalInfoDTO
            {
                Name = model2.Name.Trim(),
                Birthday = model2.Birthday,
                IDExpireDate = model2.IDExpireDate,
                County = model2.County,
                Province = model2.Province,
                Gender = model2.Gender,
                Married = model2.Married,
                IDAddress = model2.IDAddress,
                IDPhoto = string.IsNullOrEmpty(imageUrl) ? "/Content/default.jpg" : imageUrl,
                IDPhotoBase64 = string.IsNullOrEmpty(imageUrl) ? "" : model2.IDPhoto,
                Race = model2.Race,
                IDNum = model2.IDNum,
                IDType = model2.IDType,
                Zipcode = model2.Zipcode,
                Updated = now,
                IdBeginDate=model2.IdBeginDate,
                Organization=model2.Organization
            };

            try
            {
                var flag = false;
                var path = "";
                //是否打开人脸识别
                int face = ServiceManagerFactory.CreateSettingService(UserGuid)
                    .GetIntValue(SettingKeyEnum.Biometric.ToString());
                if (face == 1)
                {
                    //全局人脸识别参数为1（不识别）
                    flag = true;
                }
                else if (face == 3 && Request.Cookies["RegistBiometric"] != null && model.Biometric.ToString() == "1")
                {
                    //全局人脸识别参数为3（自选人脸），页面cookie身份证打勾，返回值为1（开启人脸）
                    flag = true;
                }

                if (flag) 
                {
                    //保存人脸图片
                    FaceService faceService = new FaceService();
                    bool ishcg = false;
                    ishcg = faceService.InsertPic(archiveDto.PersonalInfo.IDNum,
                        FacePictureTypeEnum.Archive, model.PersonalInfo.PictureBase64,out path);
                    if (!ishcg)
                    {
                        TempData["ErrorMessage"] = "建档失败，人脸图片保存错误";
                        return RedirectToAction("Create");
                    }
                }

                // 操作人所属浆站code开头为0X4开头
                var orgCode = User.User.DeptCode.ToUpper().TrimStart('4');
                orgCode = orgCode.Replace('A', '1');
                orgCode = orgCode.Replace('B', '2');
                orgCode = orgCode.Replace('C', '3');
                orgCode = orgCode.Replace('D', '4');
                orgCode = orgCode.Replace('E', '5');
                orgCode = orgCode.Replace('F', '6');
                orgCode = orgCode.Replace('G', '7');
                orgCode = orgCode.Replace('H', '8');
                orgCode = orgCode.Replace('I', '9');
                // CreateArchive returns the stored DTO. Its Id feeds the face record below and its
                // ID number drives every redirect. An ArchiveExistException from it goes to the
                // catch at the end of this action.
                archiveDto = archiveService.CreateArchive(archiveDto, orgCode);

                // 增加系统日志
                try
                {
                    // Logging has its own try, so a failure only writes to the error log and the
                    // new archive still leads to the redirect below.
                    var sysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                    var newDto=sysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.AddNewArchive);
                    newDto.LogContent = string.Format("账号{0}在{1}新建了浆员档案，档案信息【身份证：{2}，姓名：{3}】", User.UserName, DateTime.Now.ToString(),
                        archiveDto.PersonalInfo.IDNum, archiveDto.PersonalInfo.Name);
                    sysOptionLogService.CreateSysOptionLog(newDto);
                }
                catch (Exception ex)
                {
                    Log.Error("记录建档操作日志失败:" + ex.Message);
                }
                try
                {
                    // Links the saved picture path and the posted score to the new archive's Id.
                    // The returned flag isn't checked, and any exception is only logged.
                    if (flag)
                    {
                        //保存人脸识别记录数据
                        bool isSaveFaceDiscernRecord = ServiceManagerFactory.CreateFaceDiscernRecordService(UserGuid).CreateFaceDiscernRecord(new FaceDiscernRecordDto()
                        {
                            EventId = archiveDto.Id,
                            Score = model.Score,
                            FaceType = FacePictureTypeEnum.Archive,
                            Created = DateTime.Now,
                            CreatorId = UserGuid,
                            ImgUrl = path
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
                //如果是居民，跳转至居民信息录入
                if (archiveDto.AreaType == AreaTypeEnum.Residence)
                {
                    // Residents go to Residence to add a residence permit first. For the companies
                    // ck and wy, other archives go to the Info page. Everyone else goes straight
                    // to fingerprint capture.
                    return RedirectToAction("Residence", new RouteValueDictionary { { "Id", archiveDto.PersonalInfo.IDNum } });
                }
                else if (ConfigHelper.CompanyName == CompanyNameEnum.ck || ConfigHelper.CompanyName == CompanyNameEnum.wy)
                {
                    return RedirectToAction("Info", new RouteValueDictionary { { "Id", archiveDto.PersonalInfo.IDNum } });
                }

                return RedirectToAction("Finger", new RouteValueDictionary { { "Id", archiveDto.PersonalInfo.IDNum } });
            }
            catch (ArchiveExistException)
            {
                // Reached when CreateArchive finds the same ID number already on file. Any face
                // picture saved above has already been written by then.
                TempData["ErrorMessage"] = "已存在相同身份证的档案，请修改后再录入";
                return RedirectToAction("Create");
            }
        }

        [HttpPost]
        public ActionResult Update(ArchiveModel model)
        {
            // Only the editable fields are set. Id identifies the archive, and status, counts and
            // creation fields are not filled on this DTO.
            var now = DateTime.Now;

            var archiveInfo = new ArchiveDTO
            {
                Id = model.Id,
                AreaType = model.AreaType,
                Job = model.Job,
                Phone = string.IsNullOrEmpty(model.Phone) ? "无" : model.Phone,
                MobilePhone = string.IsNullOrEmpty(model.MobilePhone) ? "无" : model.MobilePhone,
                PlasmaType = model.PlasmaType,
                Maintainer = model.Maintainer,
                SecondMaintainer = model.SecondMaintainer,
                Remark = model.Remark,
                TransportFee = model.TransportFee,
                AssociatedName = model.AssociatedName,
                CardStatus = model.CardStatus
            };

            if (model.ReactionBelongRangeRegion != null)
            {
                archiveInfo.ReactionBelongRangeRegion = string.IsNullOrEmpty(model.ReactionBelongRangeRegion.Trim()) ? null : model.ReactionBelongRangeRegion.Trim();
            }

            // IDExpireDate is copied only when the IdExpireDateCanBeUpdate setting is on;
            // otherwise it stays at its default in the DTO.
            var IdExpireDateCanBeUpdate = ServiceManagerFactory.CreateSettingService(new Guid()).GetBoolValue(
                SettingKeyEnum.IdExpireDateCanBeUpdate);
            archiveInfo.PersonalInfo = new PersonalInfoDTO();
            archiveInfo.PersonalInfo.Province = model.PersonalInfo.Province;
            archiveInfo.PersonalInfo.County = model.PersonalInfo.County;
            archiveInfo.PersonalInfo.IDAddress = model.PersonalInfo.IDAddress;
            archiveInfo.PersonalInfo.Zipcode = model.PersonalInfo.Zipcode;
            archiveInfo.PersonalInfo.IDType = model.PersonalInfo.IDType;
            archiveInfo.PersonalInfo.Name = model.PersonalInfo.Name;
            archiveInfo.PersonalInfo.Gender = model.PersonalInfo.Gender;
            archiveInfo.PersonalInfo.Married = model.PersonalInfo.Married;
            archiveInfo.PersonalInfo.Race = model.PersonalInfo.Race;
            archiveInfo.PersonalInfo.Birthday = model.PersonalInfo.Birthday;
            archiveInfo.PersonalInfo.Organization = model.PersonalInfo.Organization;
            archiveInfo.PersonalInfo.IdBeginDate = model.PersonalInfo.IdBeginDate;
            if (IdExpireDateCanBeUpdate)
            {
                archiveInfo.PersonalInfo.IDExpireDate = model.PersonalInfo.IDExpireDate;
            }
            archiveInfo.PersonalInfo.IDNum = model.PersonalInfo.IDNum;

            //更新

            var dto = ServiceManagerFactory.CreateArchiveService(UserGuid).UpdateArchiveInfo(archiveInfo,
                    false, ConfigHelper.CanUpdatePlasmaType);



            // The success message is set only after UpdateArchiveInfo returns. The Edit redirect
            // is keyed by the ID number in the returned DTO, not the posted one.
            TempData["Message"] = "更新成功";

            return RedirectToAction("Edit", new RouteValueDictionary { { "Id", dto.PersonalInfo.IDNum } });
        }

        public ActionResult Residence(string id, string rid = "")
        {
            var model = new ResidenceModel();
            // The expiry defaults to today, and the IsView check at the end depends on this. It
            // stays today unless a residence is loaded through rid.
            model.ExpiredDate = DateTime.Now.Date;
            // 显示或更新居住证
            if (!id.IsNullOrWhiteSpace())
            {
                // With an ID number, loads the archive and all its residences for the list. An
                // unknown ID number is not caught in this action.
                var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);
                var residences =
                    ServiceManagerFactory.CreateArchiveService(UserGuid).GetResidences(archive.Id);
                var residenceModels = new List<ResidenceModel>();
                model.Archive = ModelTransfer.ArchiveTransfer(archive);
                foreach (var residence in residences)
                {
                    residenceModels.Add(new ResidenceModel
                    {
                        Id = residence.Id,
                        ResidencePermitNum = residence.ResidencePermitNum,
                        DateCollected = residence.DateCollected,
                        Created = residence.Created,
                        Address = residence.Address,
                        ExpiredDate = residence.ExpiredDate,
                        Village = residence.Village,
                        County = residence.County,
                        City = residence.City,
                        Township = residence.Township,
                        StatusEnum = residence.StatusEnum,
                        AuthorityOrg = residence.AuthorityOrg,
                        ResidencePhoto = residence.ResidencePhoto,
                        ResidenceBack = residence.ResidenceBack,
                        ResidenceFront = residence.ResidenceFront,
                        Creator = residence.Creator,
                        Updated = residence.Updated
                    });
                }
                // 通过RID进行居住证数据的更新
                if (!rid.IsNullOrWhiteSpace())
                {
                    // rid selects one of this archive's residences to prefill the form for
                    // editing. A malformed Guid, or one not in the list, leaves the blank form
                    // with today's expiry.
                    Guid guid;
                    if (Guid.TryParse(rid, out guid))
                    {
                        var residence = residenceModels.FirstOrDefault(e => e.Id == guid);
                        if (residence != null)
                        {
                            model.Id = guid;
                            model.ResidencePermitNum = residence.ResidencePermitNum;
                            model.Created = residence.Created;
                            model.DateCollected = residence.DateCollected;
                            model.Address = residence.Address;
                            model.City = residence.City;
                            model.County = residence.County;
                            model.Township = residence.Township;
                            model.Village = residence.Village;
                            model.ResidencePhoto = residence.ResidencePhoto;
                            model.ResidenceFront = residence.ResidenceFront;
                            model.ResidenceBack = residence.ResidenceBack;
                            model.AuthorityOrg = residence.AuthorityOrg;
                            model.CreatedOrg = residence.CreatedOrg;
                            model.ExpiredDate = residence.ExpiredDate;
                            model.Creator = residence.Creator;
                            model.Updated = residence.Updated;
                        }
                    }
                }

                ViewBag.Residences = residenceModels;
            }
            else
            {
                // Without an ID number the page shows a blank form whose archive has Guid.Empty as
                // Id.
                model.Archive = new ArchiveModel
                {
                    Id = Guid.Empty
                };
            }
            ViewBag.IdNum = id;
            // 如果失效日期不是今天
            if (model.ExpiredDate.Date != DateTime.Now.Date)
            {
                // A loaded residence whose expiry isn't today opens in view mode, for example one
                // expiring next year. A fresh form, or a residence expiring today, stays editable.
                ViewBag.IsView = true;
            }
            var result = View(model);


            return result;
        }

        [HttpPost]
        public ActionResult Residence(string id, ResidenceModel model)
        {
            // Collection, creation and update times and the creator fields come from the server
            // clock and the signed-in user, overriding anything posted. Every saved residence is
            // marked Available.
            model.DateCollected = DateTime.Now;
            model.Created = DateTime.Now;
            model.Creator = User.User.Name;
            model.CreatedOrgId = User.User.DeptCode;
            model.CreatedOrg = User.User.DeptName;
            model.StatusEnum = AvailableOrNotEnum.Available;
            model.Updated = DateTime.Now;

            var residence = ModelTransfer.ResidenceTransfer(model);

            // 插入或者更新省市县乡村的维护信息
            var flag = false;
            // Records the township in a group keyed by the enum name "County" plus the county
            // name, so county X gives "CountyX". The village is recorded under "Township" plus the
            // township name. Later forms can read these groups as cascading choices.
            var configService = ServiceManagerFactory.CreateConfigurationService(UserGuid);
            configService.AddConfiguration(ConfigurationGroupEnum.County + residence.County, residence.Township,
                residence.Township);

            configService.AddConfiguration(ConfigurationGroupEnum.Township + residence.Township, residence.Village,
                residence.Village);
            // A non-empty Id means an existing residence is being edited. The redirect back to the
            // list happens whatever UpdateResidence returns.
            if (residence.Id != Guid.Empty)
            {
                flag = ServiceManagerFactory.CreateArchiveService(UserGuid).UpdateResidence(residence);
                return RedirectToAction("Residence",
                    new RouteValueDictionary { { "Id", model.Archive.PersonalInfo.IDNum } });
            }

            // A new residence returns to the list only when creation succeeds; otherwise the
            // posted form is shown again. Both redirects read model.Archive.PersonalInfo.IDNum, so
            // the form has to post the archive's ID number.
            flag = ServiceManagerFactory.CreateArchiveService(UserGuid).CreateResidence(residence);
            if (flag)
            {
                return RedirectToAction("Residence",
                    new RouteValueDictionary { { "Id", model.Archive.PersonalInfo.IDNum } });
            }

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteResidence(string idNum, Guid residenceId)
        {
            // The delete result is not used; the action always returns to the residence list for
            // that ID number.
            var result = ServiceManagerFactory.CreateArchiveService(UserGuid).DeleteResidence(idNum, residenceId);

            return RedirectToAction("Residence", new RouteValueDictionary { { "Id", idNum } });
        }

        /// <summary>
        /// 指纹
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Finger(string id)
        {
            try
            {
                ArchiveDTO archiveDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);
                var model = new FingerListModel
                {
                    Archive = ModelTransfer.ArchiveTransfer(archiveDto),
                    PersonalInfoId = archiveDto.PersonalInfo.Id,
                    IDNum = archiveDto.PersonalInfo.IDNum
                };
                // Builds one row per finger name in the "fingerprint" configuration group. A row
                // carries the stored print's Value and Id when a print has the same name, and
                // nulls otherwise. Stored prints whose name isn't configured are not shown.
                var configurations =
                    ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("fingerprint");

                var existFingerPrints =
                    ServiceManagerFactory.CreateArchiveService(UserGuid).GetAllFingerPrints(archiveDto.Id);

                foreach (var configuration in configurations)
                {
                    var fingerprint = new FingerprintModel
                    {
                        Name = configuration.Value,
                        Value = existFingerPrints.FingerPrints.FirstOrDefault(e => e.Name == configuration.Value)?.Value,
                        Id = existFingerPrints.FingerPrints.FirstOrDefault(e => e.Name == configuration.Value)?.Id,
                    };

                    model.Fingerprints.Add(fingerprint);
                }

                return View(model);
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "找不到对应的档案数据";
                // A missing archive renders the Finger view with no model, only the error message.
                return View();
            }
        }

        [HttpPost]
        public ActionResult Finger(FingerprintModel model)
        {
            // Saves a single print for the posted PersonalInfoId and returns its new Id and Value
            // as JSON. HttpStatusCode.Accepted is only a field in the body; the response uses the
            // default status.
            var record = new FingerPrintDTO
            {
                CreatorId = User.User.Id,
                CreatorName = User.User.Name,
                Name = model.Name,
                Value = model.Value,
                DateCollected = DateTime.Now,
                Updated = DateTime.Now
            };

            var result = ServiceManagerFactory.CreateArchiveService(UserGuid)
                .CreateFingerprint(model.PersonalInfoId, record);

            return Json(new { Message = "添加成功", Status = HttpStatusCode.Accepted, Data = new { result.Id, result.Value } });
        }

        [HttpPost]
        public ActionResult SaveFingers(FingerListModel model)
        {
            // Only the combined station-and-platform plan is handled. The local plan throws
            // WrongFingerPlanException, and any other value throws ArgumentOutOfRangeException.
            var fingerPlan = ConfigHelper.FingerValidPlan;
            switch (fingerPlan)
            {
                case FingerValidPlanEnum.站内和平台校验:
                    var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
                    var archive = archiveService.GetArchiveByIdNum(model.IDNum);
                    var requiredFingers = ConfigHelper.GetValidFingers;
                    // Only posted rows with a value count as captured.
                    var fingers = model.Fingerprints.Where(d => d.Value.NotNullOrEmpty()).ToList();

                    // Review is needed when the captured count differs from the required list or a
                    // required name is missing. With A and B required, capturing A, B and C needs
                    // review by count, and capturing only A fails both tests.
                    bool needAudit = requiredFingers.Count != fingers.Count;

                    foreach (var name in requiredFingers)
                    {
                        if (!fingers.Any(d => d.Name.Equals(name)))
                        {
                            needAudit = true;
                        }
                    }

                    if (needAudit)
                    {
                        // An incomplete set is marked pending and flagged for approval with the
                        // operator's reason; a complete set is marked passed.
                        archive.FingerValidStatus = FingerValidEnum.待核实;
                        archive.FingerValidNeedApprove = true;
                        archive.FingerValidReason = model.Reason;
                    }
                    else
                    {
                        archive.FingerValidStatus = FingerValidEnum.校验通过;
                    }
                    archive.FingerValidStatus = needAudit ? FingerValidEnum.待核实 : FingerValidEnum.校验通过;

                    // The status is stored before the prints are replaced, so it is already saved
                    // when the later steps run.
                    archiveService.UpdateArchiveInfo(archive, true, false);

                    // Replacement is delete-then-insert. Every stored print is removed locally,
                    // the external API is sent a DELETE naming them for this station, then each
                    // captured print is stored locally and the whole new set goes out with PUT.
                    // Neither API response is inspected.
                    var existFingers =
                        archiveService.GetAllFingerPrints(archive.Id).FingerPrints;

                    foreach (var existFinger in existFingers)
                    {
                        archiveService.DeleteFingerPrints(archive.Id, existFinger.Id);
                    }

                    var url = ConfigHelper.GetStr("Finger.ValidAPI", "");
                    var code = ConfigHelper.GetStr("Station.Code", "");
                    var result = HttpRequestHelper.DeleteRequest(url, existFingers.Select(e => new
                    {
                        IdNum = model.IDNum,
                        Name = e.Name,
                        Org = code
                    }));

                    foreach (var finger in fingers)
                    {
                        var record = new FingerPrintDTO
                        {
                            Created = DateTime.Now,
                            CreatorId = UserGuid.ToString(),
                            CreatorName = User.User.Name,
                            Name = finger.Name,
                            Value = finger.Value,
                            DateCollected = DateTime.Now,
                            Updated = DateTime.Now
                        };

                        // New records attach to the archive's PersonalInfo Id, while the deletes
                        // above use the archive Id.
                        archiveService.CreateFingerprint(archive.PersonalInfo.Id, record);
                    }

                    result = HttpRequestHelper.PutRequest(url, fingers.Select(e => new
                    {
                        IdNum = model.IDNum,
                        Name = e.Name,
                        Value = e.Value,
                        Org = code
                    }));

                    if (needAudit)
                    {
                        TempData["FingerPrintSaveResult"] = "保存成功，此浆员指纹待审批";
                    }
                    else
                    {
                        TempData["FingerPrintSaveResult"] = "保存成功，指纹通过";
                    }
                    break;
                case FingerValidPlanEnum.本地校验:
                    throw new WrongFingerPlanException();
                default:
                    throw new ArgumentOutOfRangeException();
            }


            return RedirectToAction("Finger", new
            {
                id = model.IDNum
            });
        }

        [HttpPost]
        public ActionResult ValidFinger(FingerprintModel model)
        {
            // With the Finger.ValidMock setting on, every print passes without calling the API.
            if (ConfigHelper.GetBool("Finger.ValidMock", false))
            {
                return Json(new
                {
                    Status = true,
                    Message = "站内对比通过",
                    Data = new
                    {
                        Value = model.Value
                    }
                }, JsonRequestBehavior.AllowGet);
            }

            var url = ConfigHelper.GetStr("Finger.ValidAPI", "");
            // Asks the external API whether this print already exists for the station. Its raw
            // string answer is inverted into Status: "false" means no match and passes, and "true"
            // means a duplicate and fails.
            var result = HttpRequestHelper.PostRequest(url, new
            {
                Value = model.Value,
                Name = model.Name,
                Org = ConfigHelper.GetStr("Station.Code", "")
            });

            switch (result)
            {
                case "false":
                    return Json(new
                    {
                        Status = true,
                        Message = "站内对比通过",
                        Data = new
                        {
                            Value = model.Value
                        }
                    }, JsonRequestBehavior.AllowGet);
                case "true":
                    return Json(new
                    {
                        Status = false,
                        Message = "站内对比失败，已存在相同指纹数据",
                        Data = new
                        {
                            Value = model.Value
                        }
                    }, JsonRequestBehavior.AllowGet);
                // Covers an empty response and any text other than the two exact lowercase words.
                default:
                    return Json(new
                    {
                        Status = false,
                        Message = "站内对比异常，请联系管理员",
                        Data = new
                        {
                            Value = model.Value
                        }
                    }, JsonRequestBehavior.AllowGet);
            }
        }

        [HttpDelete]
        public ActionResult Finger(Guid archiveId, Guid id)
        {
            // Deletes one print by archive Id and print Id, and reports success in the body; an
            // exception from the delete is not caught here.
            ServiceManagerFactory.CreateArchiveService(UserGuid).DeleteFingerPrints(archiveId, id);
            var result = new UpdateResultModel
            {
                Message = "删除成功",
                Status = HttpStatusCode.Accepted
            };
            return Json(result);
        }

        /// <summary>
        /// 人脸
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Face(string id)
        {
            try
            {
                FaceService faceService = new FaceService();
                var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);
                // The ID photo is replaced with the default image before the transfer, so the face
                // page shows the default image, not the stored ID photo.
                archive.PersonalInfo.IDPhoto = "/Content/default.jpg";
                var model = new FaceModel
                {
                    Archive = ModelTransfer.ArchiveTransfer(archive),
                    PersonalInfoId = archive.PersonalInfo.Id,
                    IDNum = archive.PersonalInfo.IDNum
                };
                // The stored archive face picture, when FaceService returns one, reaches the view
                // through FacePice.
                string baset4 = faceService.GetPictureByCondition(archive.PersonalInfo.IDNum,
                    type: FacePictureTypeEnum.Archive); ;
                if (baset4 != null)
                {
                    model.Archive.PersonalInfo.FacePice = baset4;
                }

                var configurations =
                    ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("fingerprint");

                var existFingerPrints =
                    ServiceManagerFactory.CreateArchiveService(UserGuid).GetAllFingerPrints(archive.Id).FingerPrints;
                return View(model);
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "找不到对应的档案数据";
                return View();
            }
        }

        [HttpPost]
        public ActionResult SaveFaces(FaceModel model)
        {
            FaceService faceService = new FaceService();
            bool ishcg = false;
            var path = "";
            // Stores the picture as the archive face picture for the posted ID number. TempData
            // "ErrorMessage" carries both the failure and the success text, and the page reloads
            // through Face.
            ishcg = faceService.InsertPic(model.IDNum, FacePictureTypeEnum.Archive,
                    model.Archive.PersonalInfo.PictureBase64,out path);
            if (!ishcg)
            {
                TempData["ErrorMessage"] = "人脸图片保存错误";
            }
            else
            {
                TempData["ErrorMessage"] = "保存成功";
            }

            return RedirectToAction("Face", new
            {
                id = model.IDNum
            });

        }
        /// <summary>
        /// 健康卡
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PlasmaCard(string id)
        {
            try
            {
                UploadService uploadService = new UploadService();

                var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);

                var model = new FaceModel
                {
                    Archive = ModelTransfer.ArchiveTransfer(archive),
                    PersonalInfoId = archive.PersonalInfo.Id,
                    IDNum = archive.PersonalInfo.IDNum
                };

                // A stored plasma card image is wrapped as a jpg data URI for the view. Without
                // one, PlasmaCardUrl keeps whatever the transfer set.
                string baset4 = uploadService.GetPlasmaPic(archive.PersonalInfo.IDNum);
                if (baset4 != null)
                {
                    baset4 = baset4 == null ? "/Content/noImg.png" : "data:image/jpg;base64," + baset4;
                    model.Archive.PersonalInfo.PlasmaCardUrl = baset4;
                }
                return View(model);
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "找不到对应的档案数据";
                return View();
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SavePlasmaCard(FaceModel model)
        {
            UploadService uoloadService = new UploadService();
            bool ishcg = false;
            // Follows the SaveFaces pattern: the outcome goes through TempData "ErrorMessage",
            // then the action returns to PlasmaCard.
            ishcg = uoloadService.InsertPlasmaPic(model.IDNum, model.Archive.PersonalInfo.PlasmaCardUrlBase64);
            if (!ishcg)
            {
                TempData["ErrorMessage"] = "供浆证图片保存错误";
            }
            else
            {
                TempData["ErrorMessage"] = "保存成功";
            }

            return RedirectToAction("PlasmaCard", new
            {
                id = model.IDNum
            });

        }

        /// <summary>
        /// 请求档案当前浆站的状态
        /// </summary>
        /// <param name="archiveId"></param>
        /// <returns></returns>
        public ActionResult GetArchiveCurrentPlasmaStatus(Guid archiveId)
        {
            var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);

            // Returns the service's message DTO as JSON, allowed over GET.
            var messageDto = archiveService.GetArchiveCurrentPlasmaStatus(archiveId);

            return Json(messageDto, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 更新档案某个浆站的状态
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult UpdateArchiveCurrentPlasmaStatus(Guid archiveId, PlasmaStatusEnum plasmaStatus)
        {
            var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);

            // Changes the archive's plasma status through a GET request and returns the updated
            // DTO as JSON.
            var archiveDto = archiveService.UpdateArchiveCurrentPlasmaStatus(archiveId, plasmaStatus);

            return Json(archiveDto, JsonRequestBehavior.AllowGet);
        }
    }
}
