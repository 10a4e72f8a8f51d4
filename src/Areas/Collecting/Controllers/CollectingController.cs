/*
 * Handles plasma collection records for the signed-in operator: a paged list, a create form with a
 * save step, editing, and a read-only view. Create finds the donor archive from one of three
 * identifiers and checks today's registration, the minimum donation interval and same-day
 * duplicates. It pre-fills a PlasmaModel and sets ViewBag.IsValidated for the form, and Save posts
 * that model back. Results cross redirects through the TempData keys "ErrorMsg" and
 * "CreateSuccess". Save also stores the creator under "Creator" plus the user name, which Create
 * reads back when the CreatorIsNotAllowToEdit setting is on.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Collecting.Controllers
{
    public class CollectingController : CollectingBaseController
    {
        /// <summary>
        /// Overrides the base controller's ViewPower with the fixed name CollectingView.
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "CollectingView";
            }
        }
        public ActionResult Index(QueryPlasmaModel model)
        {
            int total;
            // The service returns one page selected by Offset and Limit, and fills total through
            // the out parameter with the count of all matches, so the pager can use it apart from
            // the page size.
            var plasmas = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaList(model.Crteria, model.IsPaied, model.Station, model.From, model.To, model.Offset, model.Limit, out total, model.CardSn, model.SupplySn);
            model.Total = total;
            var pList = new List<PlasmaModel>();
            foreach (var p in plasmas)
            {
                pList.Add(ModelTransfer.PlasmaTransfer(p, true, false));
            }

            // These TempData entries are written by Create, Save and the Edit actions before they
            // redirect here, so a message set before the redirect appears once on this page.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.PlasmaList = pList;
            ViewBag.QueryModel = model;

            return View();
        }

        public ActionResult Create(IdsModel ids)
        {
            // Save copies DeptCode into CollectedBranchCode, so an operator without a department
            // is sent back to the list before any form is built.
            if (string.IsNullOrEmpty(this.User.User.DeptCode))
            {
                TempData["ErrorMsg"] = "操作失败，该操作员未分配部门";
                return RedirectToAction("Index");
            }
            else
            {
                ViewBag.ErrorMsg = TempData["ErrorMsg"];
                ViewBag.CreateSuccess = TempData["CreateSuccess"];

                PlasmaModel plasma = new PlasmaModel();
                plasma.Creator = this.User.User.Name;
                plasma.Registration = new RegistrationModel();
                plasma.Registration.Archive = new ArchiveModel();
                var settingService = ServiceManagerFactory.CreateSettingService(UserGuid);
                // Volume and circulation count start from configured defaults, and the operator
                // can change them on the form.
                plasma.CollectedVolume = settingService.GetIntValue(SettingKeyEnum.DefaultCollectedVolume.ToString());
                plasma.CirculationTimes = settingService.GetIntValue(SettingKeyEnum.DefaultCirculationTimes.ToString());

                // When the posted identifiers are not valid, a blank form with the defaults is
                // shown and IsValidated stays false.
                if (!ids.Valid)
                {
                    ViewBag.IsValidated = false;
                    return View(plasma);
                }
                ArchiveDTO archive = null;

                ViewBag.IsValidated = false;
                try
                {
                    // Only the first non-blank identifier is used, in the order ID number, plasma
                    // card, supply number. If all three are blank, archive stays null and the form
                    // shows no donor data.
                    if (!string.IsNullOrWhiteSpace(ids.IdNum) && !string.IsNullOrEmpty(ids.IdNum))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!string.IsNullOrWhiteSpace(ids.PlasmaCard) && !string.IsNullOrEmpty(ids.PlasmaCard))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    else if (!string.IsNullOrWhiteSpace(ids.SupplyNum) && !string.IsNullOrEmpty(ids.SupplyNum))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                    }
                    if (archive != null)
                    {
                        plasma.Registration.Archive = ModelTransfer.ArchiveTransfer(archive);

                        // A missing registration for today surfaces as NoRegistrationException,
                        // which is caught below.
                        var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archive.Id, true);
                        // Collection is allowed only when the registration is not GroupRAndD and
                        // passed validation. The interval check runs before the same-day duplicate
                        // check, so only one of the two messages can appear.
                        if (registration.SourceType != SourceTypeEnum.GroupRAndD && registration.ValidationResult == ValidationStatusEnum.Success)
                        {
                            // HasPlasmaRecordInDays fills daysLimit, so the message can
                            // show the configured interval.
                            int daysLimit = 0;
                            var result = ServiceManagerFactory.CreatePlasmaService(UserGuid).HasPlasmaRecordInDays(archive.Id, out daysLimit);
                            if (result)
                            {
                                ViewBag.ErrorMsg = $"距上一次献浆的限制时间{daysLimit}天才能登记，暂时无法献浆";
                            }
                            else
                            {
                                var hasPlasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).AlreadyCreatedPlasmaRecordOnToday(archive.Id);
                                if (hasPlasma)
                                {
                                    ViewBag.ErrorMsg = "该浆员今天已经录入了采浆信息，请勿重复录入";
                                }
                                else
                                {
                                    // This is the only branch that sets IsValidated to true.
                                    ViewBag.IsValidated = true;
                                }
                            }
                        }
                        else
                        {
                            ViewBag.ErrorMsg = "浆员未有有效献浆登记 或 未通过采前验证，无法献浆";
                        }
                        // The registration is copied even when validation failed, so the form
                        // still shows the donor's data next to the error message.
                        plasma.Registration = ModelTransfer.RegistrationTransfer(registration);
                        plasma.SupplySn = registration.SupplyNum;

                        // With no linked blood test result the registration's plasma type is used;
                        // once a result exists, its type takes precedence.
                        if (registration.BloodTestResultId == null)
                        {
                            plasma.PlasmaType = registration.PlasmaType;
                        }
                        else
                        {
                            var testResult = ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(registration.BloodTestResultId.Value);
                            plasma.PlasmaType = testResult.PlasmaType;
                        }

                        int lastDays = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaDaysSinceLastTime(archive.Id);
                        // A value of 0 is shown as a first donation; for example, 14 produces the
                        // interval message with 14 days.
                        ViewBag.DaysSinceLastTime = lastDays == 0 ? "该浆员是首次献浆" : $"该浆员距离上一次献浆天数间隔为【{lastDays}】天";
                        ViewBag.LastOnlinePaid = null;

                        // Applies only when the configured station code is 44012. If the donor has
                        // exactly one record in the current month, its IsOnlinePaid value is
                        // carried onto the new record. With zero or several records,
                        // LastOnlinePaid stays null.
                        if (ConfigHelper.StationCode == "44012")
                        {
                            var plasmasMonth = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmasByArchiveIdAndMonth(DateTime.Now, archive.Id);
                            if (plasmasMonth.Count() == 1)
                            {
                                ViewBag.LastOnlinePaid = plasmasMonth.First().IsOnlinePaid;
                                plasma.IsOnlinePaid = ViewBag.LastOnlinePaid;
                            }
                        }
                    }
                }
                catch (NoRegistrationException)
                {
                    // Either lookup failure leaves IsValidated false, and the partly filled model
                    // is still rendered with the message.
                    ViewBag.ErrorMsg = "浆员还没有登记";
                }
                catch (ArchiveNotFoundException)
                {
                    ViewBag.ErrorMsg = "没有该用户档案";
                }
                // When the setting is on, the creator entered in the last Save replaces the
                // signed-in user's name.
                if (settingService.GetBoolValue(SettingKeyEnum.CreatorIsNotAllowToEdit))
                {
                    if (!string.IsNullOrEmpty(TempData["Creator" + this.User.User.Name] as string))
                    {
                        plasma.Creator = TempData["Creator" + this.User.User.Name] as string;
                    }
                }
                return View(plasma);
            }
        }

        public ActionResult Save(PlasmaModel plasma)
        {
            // The creator is stored before any check, so it is carried back to Create even when
            // this save is rejected.
            TempData["Creator" + this.User.User.Name] = plasma.Creator;
            IPlasmaService plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);
            try
            {
                // GetPlasma is used as an existence test on the supply number: if it returns, a
                // record already exists and the save stops. NotFoundException is the normal path
                // and falls through to creation.
                plasmaService.GetPlasma(plasma.SupplySn);
                TempData["ErrorMsg"] = "该浆员今日已录入血浆信息，请勿重复录入";
                TempData["CreateSuccess"] = false;
                return SaveAutoRedirect("Create");
            }
            catch (NotFoundException)
            {
            }
            ViewBag.CreateSuccess = false;
            // A registration id of Guid.Empty means the form was never filled from a valid
            // registration, so nothing is created.
            if (plasma == null || plasma.Registration == null || plasma.Registration.Id == Guid.Empty)
            {
                ViewBag.ErrorMsg = "数据不正确，无法新建血浆信息";
            }
            else
            {

                plasma.Updated = DateTime.Now;
                // Expiry is three years after collection minus one day; a collection on the 10th
                // of a month expires on the 9th of that month three years later.
                plasma.ExpiredDate = plasma.DateCollected.AddYears(3).AddDays(-1);
                plasma.CollectedBranchCode = this.User.User.DeptCode;
                // A new record always starts unpaid, with no blood sample and no blood location.
                plasma.IsPaid = false;

                plasma.BloodLocation = BloodLocationEnum.Nowhere;
                plasma.BloodStatus = BloodStatusEnum.NoBlood;

                plasma.Created = DateTime.Now;
                #region 跨月补录

                // Only dates after today are rejected; earlier dates are accepted, which allows
                // late entry across months as the region title says.
                if (plasma.DateCollected.Date > DateTime.Now.Date)
                {
                    TempData["ErrorMsg"] = "血浆采集时间不能大于当天时间，请核查";
                    return SaveAutoRedirect("Create");
                }
                #endregion

                var isChange = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsAllowChangePlasmaType);
                //判断是否”允许采集员变更血浆类型“，如果允许，将血浆类型设置成【普通】;否的话就不不管  
                if (isChange)
                {
                    plasma.PlasmaType = (int)PlasmaTypeEnum.Normal;
                }
                if (plasmaService.CreatePlasma(ModelTransfer.PlasmaTransfer(plasma)))
                {
                    TempData["ErrorMsg"] = "血浆采集信息录入成功";
                    TempData["CreateSuccess"] = true;

                    // The saved record is read back by supply number so the log can use its
                    // archive and registration details.
                    var newPlasma = plasmaService.GetPlasma(plasma.SupplySn);

                    #region 创建操作日志

                    var sysOptionService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                    SysOptionLogDto logDto = sysOptionService.GetLogOptionDto(SysOptionLogTypeEnum.WorkRelated);
                    // A missing plasma card number is replaced by a placeholder so the log text
                    // has no empty field.
                    logDto.LogContent = string.Format("账号{0}在{1}新建了血浆采集，采浆信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，采浆护士：{6}，机采量：{7}】",
                        this.User.UserName,
                        DateTime.Now.ToString(),
                        newPlasma.Registration.Archive.PersonalInfo.IDNum,
                        newPlasma.Registration.Archive.PersonalInfo.Name,
                        newPlasma.Registration.Archive.PlasmaCard ?? "无",
                        newPlasma.Registration.SupplyNum,
                        newPlasma.Creator,
                        newPlasma.CollectedVolume);
                    sysOptionService.CreateSysOptionLog(logDto);
                    #endregion
                }
                else
                {
                    // CreateSuccess is not set on failure, so Create sees no success flag.
                    TempData["ErrorMsg"] = "血浆采集信息录入失败，请核查";
                }
            }

            // Every path that reaches here returns to the create form through SaveAutoRedirect.
            return SaveAutoRedirect("Create");
        }

        [HttpGet]
        public ActionResult Edit(Guid Id)
        {
            IPlasmaService plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);

            ViewBag.CreateSuccess = false;
            try
            {
                // GetPlasma throws PlasmaRecordNotFoundException when no record has this id; the
                // catch below sends the user back to the list.
                var plasma = plasmaService.GetPlasma(Id);
                PlasmaModel model = ModelTransfer.PlasmaTransfer(plasma, true, false);

                ViewBag.LastOnlinePaid = null;
                // Applies only for station code 44012, using the month of this record's collection
                // date. LastOnlinePaid is offered when the month has at least two records and the
                // first two share IsOnlinePaid, unless there are exactly three and the last one is
                // the record being edited. For example, with three records whose first two are
                // unpaid online, editing the third leaves it null, and editing the first offers
                // false.
                if (ConfigHelper.StationCode == "44012")
                {
                    var plasmasMonth = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmasByArchiveIdAndMonth(plasma.DateCollected, model.Registration.Archive.Id);
                    if (plasmasMonth.Count() >= 2 && plasmasMonth[0].IsOnlinePaid == plasmasMonth[1].IsOnlinePaid)
                    {
                        if (plasmasMonth.Count() == 3 && plasmasMonth.Last().Id == plasma.Id)
                        {
                        }
                        else
                        {
                            ViewBag.LastOnlinePaid = plasmasMonth[0].IsOnlinePaid;
                        }
                    }
                }
                return View(model);
            }
            catch (PlasmaRecordNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
            }

            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult Edit(PlasmaModel plasma)
        {
            IPlasmaService plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);
            ViewBag.CreateSuccess = false;
            if (plasma == null)
            {
                TempData["ErrorMsg"] = "数据不正确，无法更新血浆信息";
            }
            else
            {
                // The update's result only chooses the message; both outcomes redirect to the
                // list.
                if (plasmaService.UpdateCollectingPlasmaInfo(ModelTransfer.PlasmaTransfer(plasma)))
                {
                    TempData["ErrorMsg"] = "血浆采集信息更新成功";
                    TempData["CreateSuccess"] = true;
                }
                else
                {
                    TempData["ErrorMsg"] = "血浆采集信息更新失败，请核查";
                }
            }
            return RedirectToAction("Index");
        }
        /// <summary>
        /// This action sits beside the base View overloads; View(plasma) below still resolves to
        /// the base View(object) because a PlasmaModel is not a Guid.
        /// </summary>
        public ActionResult View(Guid id)
        {
            IPlasmaService plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);

            ViewBag.CreateSuccess = false;
            try
            {
                PlasmaDTO plasmaDTO = plasmaService.GetPlasma(id);
                // Reactions are loaded by registration id and attached to the DTO before
                // conversion, so the model passed to the view includes them.
                CollectingReactionDTO reaction = plasmaService.GetCollectingReactions(plasmaDTO.Registration.Id);
                plasmaDTO.CollectingReaction = reaction;
                var plasma = ModelTransfer.PlasmaTransfer(plasmaDTO, true, true);
                return View(plasma);
            }
            catch (PlasmaRecordNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
            }

            return RedirectToAction("Index");
        }
    }
}
