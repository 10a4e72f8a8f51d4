/*
 * Serves the canteen meal-record pages: a paged list, a lookup form that finds a donor's
 * registration before a record is made, a detail view and a save action. Create finds a
 * registration from one of three inputs, in this order: supply number, plasma card, then ID
 * number. It then blocks creation when the person has given no plasma today or already has a meal
 * record today. Save repeats the once-a-day check before inserting, leaves a message in TempData
 * and redirects to Create, which shows that message through ViewBag.ErrorMsg. Each service is
 * built per call with the current UserGuid.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.CanteenDiningManage;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.CanteenDiningManage.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.CanteenDiningManage.Controllers
{
    /// <summary>
    /// 食堂信息
    /// </summary>
    public class CanteenController : BaseController
    {
        public override string ViewPower => Models.ViewPower.Canteen;

        [HttpGet]
        public ActionResult Index(QueryCanteenModel model)
        {
            int total;
            // The query model supplies the criteria, a From/To range and Offset/Limit paging; the
            // service returns one page of DTOs and reports a count through total.
            var list = ServiceManagerFactory.CreateCanteenService(UserGuid).GetAllCanteenList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total);
            var canteenList=new List<CanteenModel>();
            foreach (var item in list)
            {
                canteenList.Add(ModelTransfer.CanteenTransfer(item));
            }
            // Written back onto the query model so the view gets both the count and the original
            // filter values.
            model.Total = total;
            ViewBag.CanteenList = canteenList;
            ViewBag.QueryModel = model;
            // Picks up a message left in TempData by an earlier request, such as the result note
            // from Save.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        /// <summary>
        /// 新增窗口
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Create(CanteenModel model)
        {
            // Stays false unless one of the lookups below succeeds, so the view starts in a
            // not-yet-validated state.
            ViewBag.IsValidated = false;
            ViewBag.ErrorMsg = TempData["ErrorMsg"];

            // The three inputs are tried in a fixed order, so a supply number wins even when a
            // card or ID number is also posted.
            if (model.SupplyNum != null)
            {
                try
                {
                    ViewBag.IsValidated = true;
                    // With a supply number, the registration is found directly, and the archive is
                    // then found separately by the same number.
                    var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(model.SupplyNum);
                    model.Registration = ModelTransfer.RegistrationTransfer(registration);
                    model.RegistrationId = registration.Id;

                    var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(model.SupplyNum);
                    model.Registration.Archive = ModelTransfer.ArchiveTransfer(archive);
                }
                catch(NoRegistrationException)
                {
                    // An empty RegistrationModel lets the form render without a registration while
                    // the message explains the failure.
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "没有相关登记信息";
                }
                catch(SampleNotFoundException)
                {
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
            }
            else if (model.PlasmaCard != null)
            {
                try
                {
                    // With a plasma card, the archive is resolved first and its Id is used to find
                    // today's registration.
                    var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(model.PlasmaCard);
                    var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archive.Id, true);
                    model.Registration = ModelTransfer.RegistrationTransfer(registration);
                    model.RegistrationId = registration.Id;
                    model.Registration.Archive = ModelTransfer.ArchiveTransfer(archive);
                    ViewBag.IsValidated = true;
                }
                catch (ArchiveNotFoundException)
                {
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "没有相关档案";
                }
                catch (NoRegistrationException)
                {
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "浆员未登记";
                }
                catch (SampleNotFoundException)
                {
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
            }
            else if (model.IdNum != null)
            {
                try
                {
                    // Same path as the plasma-card branch, but the archive is found by ID number.
                    var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(model.IdNum);
                    var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archive.Id, true);
                    model.Registration = ModelTransfer.RegistrationTransfer(registration);
                    model.RegistrationId = registration.Id;
                    model.Registration.Archive = ModelTransfer.ArchiveTransfer(archive);
                    ViewBag.IsValidated = true;
                }
                catch (ArchiveNotFoundException)
                {
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "没有相关档案";
                }
                catch (NoRegistrationException)
                {
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "浆员未登记";
                }
                catch (SampleNotFoundException)
                {
                    model.Registration = new RegistrationModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
            }
            else
            {
                // With no input at all, an empty registration lets the blank lookup form render.
                model.Registration = new RegistrationModel();
            }

            #region 检验是否需要创建血浆记录
            // RegistrationId is set only after a successful lookup, so these checks are skipped
            // when the lookup failed or nothing was entered.
            if (model != null && model.RegistrationId != null && model.RegistrationId != default(Guid))
            {
                var todayPlasmas = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetTodayPlasmasByRegistrationId(model.RegistrationId.Value);
                // A null result means no plasma record exists today for this registration, so
                // creation is blocked.
                if (todayPlasmas == null)
                {
                    ViewBag.IsValidated = false;
                    ViewBag.ErrorMsg = "当前人员今日还未献浆";
                }

                // Runs after the plasma check, so when both fail, the duplicate-record message
                // replaces the earlier one.
                var todayRecord = ServiceManagerFactory.CreateCanteenService(UserGuid).GetTodayCanteen(model.RegistrationId.Value);
                if (todayRecord != null)
                {
                    ViewBag.IsValidated = false;
                    ViewBag.ErrorMsg = "当前人员今日已创建过用餐记录";
                }
            }
            #endregion

            return View(model);
        }
        [HttpGet]
        public ActionResult Info(Guid id)
        {
            // A default model is created first so that the not-found catch below still has an
            // object to fill and return.
            var model = new CanteenModel();
            try
            {
                //获取用餐记录
                var canteen = ServiceManagerFactory.CreateCanteenService(UserGuid).GetCanteenById(id);
                model = ModelTransfer.CanteenTransfer(canteen);

                //根据用餐记录获取登记信息
                var registration = new RegistrationDTO();
                try
                {
                    // The registration lookup is skipped when the meal record has no registration
                    // Id or holds an empty Guid.
                    if (model.RegistrationId != null && model.RegistrationId != default(Guid))
                    {
                        registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationId(model.RegistrationId.Value);
                        model.Registration = ModelTransfer.RegistrationTransfer(registration);
                    }
                }
                catch
                {
                    // Any failure in the registration lookup is absorbed here, leaving an empty
                    // registration; the message goes to TempData, not ViewBag.
                    model.Registration = new RegistrationModel();
                    TempData["ErrorMsg"] = "数据错误";
                }
            }
            catch (EntityNotExistException ex)
            {
                // Only the canteen-not-found case is handled explicitly; other
                // EntityNotExistException messages fall through to the final return with the model
                // as it stood.
                if (ex.Message.Contains("NotFindCanteenInfo"))
                {
                    model.Registration = new RegistrationModel();
                    return View("Info", model);
                }
            }
            return View(model);
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Save(CanteenModel model)
        {
            var canteenService = ServiceManagerFactory.CreateCanteenService(UserGuid);
            //检查今日是否已经创建用餐记录
            var todayRecord = canteenService.GetTodayCanteen(model.RegistrationId.Value);
            // The once-a-day rule is checked again at save time because Create's check ran on an
            // earlier request.
            if (todayRecord != null)
            {
                TempData["ErrorMsg"] = "当前人员今日已创建过用餐记录";
            }
            else
            {
                // The record stores only the registration link and the server's local time of
                // creation.
                var dto = new CanteenDto
                {
                    Created = DateTime.Now,
                    RegistrationId = model.RegistrationId.Value
                };

                bool isSuccess = canteenService.CreateCanteen(dto);

                // The same TempData key that carries error text also carries this success note,
                // which Create shows after the redirect.
                TempData["ErrorMsg"] = "新增记录成功";

            }

            // Sends the user back to Create, where the message in TempData is moved into
            // ViewBag.ErrorMsg.
            return SaveAutoRedirect("Create");
        }
    }
}
