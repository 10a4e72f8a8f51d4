/*
 * Handles the create, list and detail pages for archive migration requests. Index pages migration
 * records by the query model's criteria, date range, offset, limit and card number, and writes the
 * total back for paging. Create looks up a donor archive by ID number or plasma card and sets
 * ViewBag.ErrorMsg when that donor cannot be migrated, with an empty message meaning the form may
 * proceed. Save stamps the posted model and stores it through the migration service. Info shows
 * one request. Save and Index hand messages to each other through the TempData ErrorMsg key.
 */
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Service;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using CALNELIA.Web.Areas.MigrateArchive.Models;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Database.Entity.ArchiveMigration;
using CALNELIA.DTO;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.MigrateArchive.Controllers
{
    public class MigrateArchiveController : BaseController
    {
        public override string ViewPower
        {
            get
            {
                return "MigrateArchive";
            }
        }

        [PowerAuth(PowerEnum.MigrateArchive_Read)]
        public ActionResult Index(BaseQueryModel model)
        {
            int total;
            // The service fills total with the full match count, which the view needs to page
            // through results beyond this slice.
            var migrateArchives = ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).GetAllMigrateArchive(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.CardSn);
            ViewBag.migrateArchiveModels = ModelTransfer.MigrateArchiveModelTransfer(migrateArchives);
            model.Total = total;
            ViewBag.QueryModel = model;
            // Shows the message that Save left before it redirected here.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        [PowerAuth(PowerEnum.MigrateArchive_Create)]
        public ActionResult Create(MigrateArchiveIdsModel ids)
        {
            var model = new MigrateArchiveModel();
            // An empty ArchiveModel lets the form render even when no archive is found.
            model.Archive = new CALNELIA.Web.Areas.Regist.Models.ArchiveModel();
            ViewBag.AlreadyHaveTodayRegistration = false;
            if (!ids.Valid)  //不带查询参数进入"创建"浆员档案的页面。
            {
                return View(model);
            }
            else
            {
                var message = string.Empty;
                var hasArchive = false;
                ViewBag.CanRegister = true;
                try
                {
                    ArchiveDTO archive = null;
                    var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
                    bool Asr = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(Utility.Enum.SettingKeyEnum.EnableArchiveSyncServe,null);

                    string accNum = "";

                    // The ID number takes precedence. The plasma card is used only when no ID
                    // number was given, and if neither is set the archive stays null and the
                    // message stays empty.
                    if (!string.IsNullOrEmpty(ids.IdNum))
                    {
                        archive = archiveService.GetArchiveByIdNum(ids.IdNum);

                    }
                    else if (!String.IsNullOrEmpty(ids.PlasmaCard))
                    {
                        archive = archiveService.GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    if (archive != null)
                    {
                        model.Archive = ModelTransfer.ArchiveTransfer(archive);
                        hasArchive = true;

                        string argchiveID = null;
                        // Checks by ID number whether the archive already exists on the new
                        // platform. A false result means the archive cannot be migrated yet.
                        bool OK = archiveService.HasArchiveInNewCloudPlatform(archive.PersonalInfo.IDNum, ref argchiveID);

                        if (!OK)
                        {
                            // Only in the PROD environment is an Outside archive reported as
                            // already migrated out. Otherwise the user is told to wait for the old
                            // system's data to finish syncing.
                            if (string.Equals(CALNELIA.Utility.ConfigHelper.CurrentEnv, "PROD") && archive.ArchiveStatus == ArchiveStatusEnum.Outside)
                            {
                                message = "该用户已经登记并审核迁出，请勿重复迁移。";
                            }
                            else
                            {
                                message = "该浆员暂时无法迁移，需等待旧系统数据完全同步。";
                            }
                        }
                        else
                        {
                            // Activated is the only status that leaves the message empty. Every
                            // other status, including any unlisted value, produces a message that
                            // blocks migration.
                            switch (archive.ArchiveStatus)
                            {
                                case ArchiveStatusEnum.Canceled:
                                    message = "用户处于取消状态，不可进行档案迁移";
                                    break;
                                case ArchiveStatusEnum.Activated:
                                    break;
                                case ArchiveStatusEnum.Migrating:
                                    message = "该用户处于迁移审核状态，请等待审核结果";
                                    break;
                                case ArchiveStatusEnum.Outside:
                                    message = "该用户已经登记并审核迁出，请勿重复迁移";
                                    break;
                                case ArchiveStatusEnum.Approving:
                                    message = "用户处于待审批状态，不可进行档案迁移";
                                    break;
                                case ArchiveStatusEnum.Approved:
                                    message = "用户处于待审批通过状态，不可进行档案迁移";
                                    break;
                                case ArchiveStatusEnum.Reject:
                                    message = "用户处于待审批拒绝状态，不可进行档案迁移";
                                    break;
                                case ArchiveStatusEnum.Unapply:
                                    message = "用户处于未申请状态，不可进行档案迁移";
                                    break;
                                default:
                                    message = "用户状态错误";
                                    break;
                            }
                        }

                        // This check runs whichever branch was taken above and can overwrite the
                        // message set there. When the donor has no registration, the service
                        // throws NoRegistrationException, which the catch below turns into its own
                        // message.
                        if (Asr)
                        {
                            RegistrationDTO r = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(archive.Id, true);
                            if (r.ExamInfoValidateionResult == ExamInfoValidationResultEnum.Failed)
                            {
                                message = "该浆员还有信息未审核，不可进行档案迁移";
                            }
                        }
                    }
                }
                catch (PersonalInfoNotFoundException)
                {
                    message = "没有该人员档案信息";
                }
                catch (ArchiveNotFoundException)
                {
                    message = "没有该人员档案信息";
                }
                catch (NoRegistrationException)
                {
                    message = "没有该人员的登记信息";
                }
                finally
                {
                    // The finally block makes the view receive HasArchive and the message even
                    // when an exception escapes this method.
                    ViewBag.HasArchive = hasArchive;
                    ViewBag.ErrorMsg = message;
                }

            }
            return View(model);
        }

        [PowerAuth(PowerEnum.MigrateArchive_Read)]
        public ActionResult Info(Guid id)
        {
            // The model starts empty so that the view still gets a model when a lookup throws.
            MigrateArchiveModel model = new MigrateArchiveModel();
            string message = string.Empty;
            try
            {
                ArchiveDTO archive = null;
                var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
                string accNum = "";
                // The id here is the migration record's id, not the archive's id.
                var migrateArchive = ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).GetMigrateArchiveId(id);
                if (migrateArchive != null)
                {
                    model = ModelTransfer.MigrateArchiveTransfer(migrateArchive);
                    archive = migrateArchive.Archive;
                }
                var userId = migrateArchive.ArchiveId;
                // The archive is fetched by the ArchiveId stored on the migration record and fills
                // model.Archive first.
                var archive1 = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveId(migrateArchive.ArchiveId);
                model.Archive = ModelTransfer.ArchiveTransfer(archive1);
                if (archive != null)
                {
                    // When the migration record carries its own Archive, that copy replaces the
                    // one just fetched. The reason is then read again through GetMigrateArchive
                    // using the archive's id.
                    model.Archive = ModelTransfer.ArchiveTransfer(archive);
                    model.MigrateReason = ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).GetMigrateArchive(archive.Id).MigrateReason;
                }
            }
            catch (PersonalInfoNotFoundException)
            {
                message = "没有该人员档案信息";
            }
            catch (ArchiveNotFoundException)
            {
                message = "没有该人员档案信息";
            }
            // An empty message means every lookup succeeded. Otherwise the model keeps whatever
            // fields were filled before the exception.
            ViewBag.ErrorMsg = message;
            return View("Info", model);
        }

        [PowerAuth(PowerEnum.MigrateArchive_Create)]
        public ActionResult Save(MigrateArchiveModel model)
        {
            // Created and Updated are both set from the server clock, so values posted for them
            // are ignored.
            model.Updated = DateTime.Now;
            model.Created = DateTime.Now;
            // Creator and Operator both take the signed-in user's name, overriding any posted
            // value.
            model.Creator = User.User.Name;
            model.Operator = User.User.Name;
            var migrateArchive = ModelTransfer.MigrateArchiveTransfer(model);
            ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).CreateMigrateArchive(migrateArchive);
            // The success text travels under the ErrorMsg key to Index, which shows it after the
            // redirect.
            TempData["ErrorMsg"] = "新建成功";
            return RedirectToAction("Index");
        }

    }
}
