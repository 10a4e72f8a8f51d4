/*
 * Handles listing, creating, editing and viewing hepatitis B antibody injection records through a
 * service from ServiceManagerFactory, converting between DTOs and view models with ModelTransfer.
 * Index pages through stored records by criteria, dates, station and card. The GET Create looks up
 * a person's archive by ID number or plasma card and decides whether a new injection may be saved.
 * The POST Edit reports its outcome through TempData and redirects to Index, which shows that
 * message on its next successful load.
 */
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    /// <summary>
    /// 乙肝注射
    /// </summary>
    public class HBsAgAntibodyInjectController : BloodTestBaseController
    {
        /// <summary>
        /// Overrides the base controller's ViewPower with this page's key.
        /// </summary>
        public override string ViewPower => "HBsAgAntibodyInject";

        /// <summary>
        /// 查询首页
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Index(QueryHBsAgAntibodyInjectModel model)
        {
            List<HBsAgAntibodyInjectModel> list = new List<HBsAgAntibodyInjectModel>();
            // Set on every request so the query form always offers the station filter.
            model.ShowStation = true;
            try
            {
                int total;
                // The service fills total with the full match count, separate from the
                // Offset/Limit page it returns.
                var result = ServiceManagerFactory.CreateHBsAgAntibodyInjectService(UserGuid).GetAllList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.Station, model.CardSn);
                foreach (HBsAgAntibodyInjectDto dto in result)
                {
                    HBsAgAntibodyInjectModel m = ModelTransfer.HBsAgAntibodyInjectTransfer(dto);
                    list.Add(m);
                }
                model.Total = total;
                ViewBag.List = list;
                ViewBag.QueryModel = model;
            }
            catch (ArchiveNotFoundException)
            {
                model.Total = 0;
                ViewBag.List = list;
                ViewBag.QueryModel = model;
                ViewBag.ErrorMsg = "没有该档案信息";
                return View();
            }
            catch (Exception)
            {
                model.Total = 0;
                ViewBag.List = list;
                ViewBag.QueryModel = model;
                ViewBag.ErrorMsg = "";
                return View();
            }
            // Picks up the message left by the POST Edit before its redirect; it is null when
            // there is none.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        /// <summary>
        /// 新建
        /// </summary>
        /// <returns></returns>
        public ActionResult Create(IdsModel ids)
        {
            HBsAgAntibodyInjectModel model = new HBsAgAntibodyInjectModel();
            model.Archive = new ArchiveModel();
            bool isCanSave = false;
            // The vaccine list is loaded even when ids is invalid, so the form can always render
            // its choices.
            ViewBag.categories = ServiceManagerFactory.CreateVaccineService(Guid.Empty).GetAllVaccines().Select(e => new { id = e.Id, name = e.Name });
            if (ids.Valid)
            {
                string errorMsg = string.Empty;
                try
                {
                    ArchiveDTO archive = null;
                    ViewBag.CanRegister = true;
                    // The ID number takes priority; the plasma card is used only when no ID number
                    // is given. If both are empty, archive stays null, and saving stays disabled
                    // with no message.
                    if (!string.IsNullOrEmpty(ids.IdNum))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!string.IsNullOrEmpty(ids.PlasmaCard))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    if (archive != null)
                    {
                        // A refused donor gets an error, and isCanSave stays false.
                        if (archive.PlasmaStatus == PlasmaStatusEnum.Refuse)
                        {
                            errorMsg = "该浆员被永拒，无法注射。";
                        }
                        else
                        {
                            model.Archive = ModelTransfer.ArchiveTransfer(archive);
                            isCanSave = true;
                            HBsAgAntibodyInjectDto lastHBsAgAntibodyInjectDto = null;
                            try
                            {
                                lastHBsAgAntibodyInjectDto = ServiceManagerFactory.CreateHBsAgAntibodyInjectService(UserGuid).GetInjectInfoByArchiveId(model.Archive.Id);
                                // Only the calendar date is compared, so a record from earlier
                                // today blocks saving, but the injection count is still computed.
                                if (lastHBsAgAntibodyInjectDto.InjectDate.Date == DateTime.Now.Date)
                                {
                                    errorMsg = "当前人员今日已录入过乙肝注射信息，请勿重复录入。";
                                    isCanSave = false;
                                }
                                // The next injection number follows the latest one; for example, a
                                // last InjectTimes of 3 gives 4.
                                model.InjectTimes = lastHBsAgAntibodyInjectDto.InjectTimes + 1;
                            }
                            catch (NoHBsAgAntibodyInjectException)
                            {
                                // The service signals that no earlier record exists by throwing
                                // this exception, which makes this the first injection.
                                model.InjectTimes = 1;
                            }
                        }
                    }
                }
                catch (PersonalInfoNotFoundException)
                {
                    errorMsg = "没有人员相关信息，请先新建档案。";
                }
                catch (ArchiveNotFoundException)
                {
                    errorMsg = "没有人员相关信息，请先新建档案。";
                }
                ViewBag.IsCanSave = isCanSave;
                ViewBag.ErrorMsg = errorMsg;
            }
            return View(model);
        }


        /// <summary>
        /// 新建
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Create(HBsAgAntibodyInjectModel model)
        {
            // 暂时过期时间取当日
            model.ExpiredDate = DateTime.Now;
            // The department code comes from the logged-in user, not from the posted form.
            HBsAgAntibodyInjectDto dto = ModelTransfer.HBsAgAntibodyInjectTransfer(model);
            dto.BranchCode = User.User.DeptCode;
            // No try/catch here, so a failed save propagates out of the action instead of showing
            // a message.
            ServiceManagerFactory.CreateHBsAgAntibodyInjectService(UserGuid).CreateHBsAgAntibodyInject(dto);
            ViewBag.ErrorMsg = "新建成功";
            // A new empty model is rendered so the form comes back cleared after a save.
            model = new HBsAgAntibodyInjectModel() { Archive = new ArchiveModel() };
            return View(model);
        }
        
        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult Edit(Guid id)
        {
            string errMessage = string.Empty;
            HBsAgAntibodyInjectModel model = new HBsAgAntibodyInjectModel();
            // Saving stays disabled unless a record with a linked archive is found.
            ViewBag.isCanSave = false;
            try
            {
                var dto = ServiceManagerFactory.CreateHBsAgAntibodyInjectService(UserGuid).GetInfoById(id);
                // If the lookup throws, model keeps the empty instance created above, and the view
                // renders blank fields.
                model = ModelTransfer.HBsAgAntibodyInjectTransfer(dto);
                if (dto.ArchiveDto != null)
                {
                    ViewBag.isCanSave = true;
                }
            }
            catch (NoHBsAgAntibodyInjectException)
            {
                errMessage = "暂未找到该人员乙肝注射信息。";
                ViewBag.isCanSave = false;
            }
            catch (ArchiveNotFoundException)
            {
                errMessage = "没有该浆员档案";
            }
            ViewBag.ErrorMsg = errMessage;
            return View(model);
        }

        /// <summary>
        /// 编辑 post
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(HBsAgAntibodyInjectModel model)
        {
            try
            {
                // Any exception is logged and turned into a failure message instead of an error
                // page.
                ServiceManagerFactory.CreateHBsAgAntibodyInjectService(UserGuid).UpdateInfo(ModelTransfer.HBsAgAntibodyInjectTransfer(model));
                // TempData survives the redirect below, and Index reads ErrorMsg from it.
                TempData["ErrorMsg"] = "更新成功";
                TempData["CreateSuccess"] = true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";
                TempData["CreateSuccess"] = false;
            }
            return RedirectToAction("Index");
        }


        /// <summary>
        /// 查看详细
        /// </summary>
        /// <returns></returns>
        public ActionResult Info(Guid id)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            // Reads both TempData flags, so a redirect that carries them can show its result here.
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            HBsAgAntibodyInjectModel model = new HBsAgAntibodyInjectModel();
            try
            {
                var dto = ServiceManagerFactory.CreateHBsAgAntibodyInjectService(UserGuid).GetInfoById(id);
                model = ModelTransfer.HBsAgAntibodyInjectTransfer(dto);
            }
            catch (NoHBsAgAntibodyInjectException)
            {
                ViewBag.ErrorMsg = "暂未找到该人员乙肝注射信息。";
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "没有该浆员档案";
            }
            // Turned on for every view of the details page, whether or not the lookup succeeded.
            model.Archive.ShowReadArchiveCode = true;
            return View("Info", model);
        }
    }
}
