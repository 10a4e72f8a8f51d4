/*
 * Manages protein electrophoresis blood samples: Index lists one page of them, Create shows the
 * entry form for one donor, Save records a new sample, and Info shows a single sample. Create
 * finds the donor archive by ID number or plasma card, then runs a series of setting-driven
 * checks, each of which can set ViewBag.AllowSave to false and overwrite ViewBag.ErrorMsg. Save
 * always redirects back to Create and passes its outcome through TempData under "SaveSpepSample",
 * which Create shows on the next request.
 */
using CALNELIA.Service;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility;
using CALNELIA.DTO.Plasma;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.Sampling.Controllers
{
    /// <summary>
    /// 蛋白电泳 血样管理
    /// </summary>
    public class SpepSampleController : SamplingBaseController
    {
        #region 显示

        public ActionResult Index(BloodSampleQueryModel queryModel)
        {
            int total;
            // The service returns only the requested page, from Offset with Limit rows, and
            // reports the full match count through total, which the view's pager reads from
            // queryModel.Total.
            List<BloodSampleDTO> dtoList = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSpepSampleList(queryModel.From, queryModel.To, queryModel.Crteria, queryModel.Offset, queryModel.Limit, out total, true, "").ToList();
            List<BloodSampleModel> data = new List<BloodSampleModel>();
            foreach (BloodSampleDTO item in dtoList)
            {
                data.Add(ModelTransfer.BloodSpepSampleTransfer(item));
            }
            queryModel.Total = total;
            // This sort reorders only the rows already fetched for this page, so it cannot move
            // rows between pages.
            ViewBag.SpepSamples = data.OrderByDescending(e=>e.CollectDate).ToList();
            ViewBag.QueryModel = queryModel;
            return View();
        }
        #endregion

        #region 新增业务

        [HttpGet]
        public ActionResult Create(IdsModel ids)
        {
            BloodSampleDisplayModel model = new BloodSampleDisplayModel();
            IArchiveService archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
            ArchiveModel archiveModel = new ArchiveModel();

            ViewBag.ErrorMsg = null;
            ViewBag.AllowSave = true;
            // A message left by Save before its redirect is shown once here, since TempData lasts
            // until it is read.
            if (TempData.ContainsKey("SaveSpepSample"))
            {
                ViewBag.ErrorMsg = TempData["SaveSpepSample"];
            }

            // An invalid request renders an empty form with saving turned off.
            if (!ids.Valid)
            {
                model.Archive = archiveModel;
                ViewBag.AllowSave = false;
                return View(model);
            }

            if (ids.IdNum != null)
            {
                try
                {
                    archiveModel = ModelTransfer.ArchiveTransfer(archiveService.GetArchiveByIdNum(ids.IdNum));
                }
                catch (CALNELIA.Utility.Exception.ArchiveNotFoundException)
                {
                    model.Archive = new ArchiveModel();
                    return View(model);
                }
            }
            // When both identifiers are given, the plasma card lookup runs second and its archive
            // replaces the one found by ID number.
            if (ids.PlasmaCard != null)
            {
                try
                {
                    archiveModel = ModelTransfer.ArchiveTransfer(archiveService.GetArchiveByPlasmaCard(ids.PlasmaCard));
                }
                catch (CALNELIA.Utility.Exception.ArchiveNotFoundException)
                {
                    // An unknown donor returns early, so none of the checks below run and
                    // AllowSave stays true.
                    model.Archive = new ArchiveModel();
                    return View(model);
                }
            }

            #region 规则：建立电泳血样的时间间隔
            DateTime now = DateTime.Now.Date;
            BloodSpepDTO lastSpepSample = null;

            try
            {
                string settingValue = ServiceManagerFactory.CreateSettingService(UserGuid).GetStringValue
                    (SettingKeyEnum.SpepSampleCollectInterval.ToString(), new SettingDTO()
                    {
                        Key = SettingKeyEnum.SpepSampleCollectInterval.ToString(),
                        Value = "365,345",
                        Type = SettingTypeEnum.References,
                        Title = SettingKeyEnum.SpepSampleCollectInterval.ToDescription(),
                        Description = SettingKeyEnum.SpepSampleCollectInterval.ToDescription()
                    });
                // Only the first comma-separated value is used. With the default "365,345", this
                // gives an interval of 365 days.
                int spepSampleCollectInterval = int.Parse(settingValue.Split(',').FirstOrDefault());
                // If the donor has no electrophoresis result, this throws NotFoundException. The
                // rule is then skipped and lastSpepSample stays null, which the next check depends
                // on.
                lastSpepSample = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetLastBloodSpepByArchiveId(archiveModel.Id, null, false);
                now = lastSpepSample.Sample.CollectDate.Date;
                // Example: a passed result collected 100 days ago with a 365-day interval gives a
                // date 265 days in the future, so a new sample is blocked. A result that did not
                // pass never blocks, whatever its age.
                if (now.AddDays(spepSampleCollectInterval) > DateTime.Now.Date
                    && lastSpepSample.SpepResult == TestResultEnum.Passed)
                {
                    ViewBag.ErrorMsg = string.Format("已有{0}天内合格蛋白电泳结果，无需再建蛋白电泳血样", spepSampleCollectInterval);
                    ViewBag.AllowSave = false;
                }
            }
            catch (CALNELIA.Utility.Exception.NotFoundException)
            {
            }
            #endregion

            #region 提示：该浆员有未做检验的蛋白电泳血样
            if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.NoReSaveSpepSampleWhenOldUndo, null))
            {
                try
                {
                    BloodSampleDTO lastSpepSampleBlood = ServiceManagerFactory.CreateSamplingService(UserGuid).GetLastSampleSpep(archiveModel.Id, null);
                    // A missing result, or a latest result whose sample is not the latest sample,
                    // means a sample is still waiting for a test, so saving is blocked.
                    if (lastSpepSample == null || lastSpepSample.SampleId != lastSpepSampleBlood.Id)
                    {
                        ViewBag.AllowSave = false;
                        ViewBag.ErrorMsg = "该浆员有未做检验的蛋白电泳血样";
                    }
                }
                catch (Exception)
                {
                }
            }
            #endregion

            #region 提示：浆员档案档案为“不允许采浆”则不允许登记
            // This check blocks saving without setting a message, so an earlier message, if any,
            // stays in place.
            if (archiveModel.PlasmaStatus == PlasmaStatusEnum.NoBlooding)
            {
                ViewBag.AllowSave = false;
            }
            #endregion

            #region 规则：是否允许浆员采浆当天采集蛋白电泳血样
            try
            {
                // If this setting is off, an ordinary registration made today does not block
                // saving. The electrophoresis check further down still applies.
                bool showNoRegistDialog = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.ShowNoRegistDialog, null);
                IRegistrationService registService = ServiceManagerFactory.CreateRegistrationService(UserGuid);
                try
                {
                    RegistrationDTO available = registService.GetLastRegistration(archiveModel.Id, true);
                    // Created is compared by calendar date only, so any registration made earlier
                    // today matches.
                    if (showNoRegistDialog && available.Created.Date == DateTime.Now.Date)
                    {
                        ViewBag.AllowSave = false;
                        ViewBag.ErrorMsg = "浆员今日已登记，不能采蛋白电泳血样";
                    }
                }
                catch (CALNELIA.Utility.Exception.NoRegistrationException)
                {
                }

                // This call is reached whether or not the donor has an ordinary registration.
                RegistrationDTO dto = registService.GetLastSpepRegistration(archiveModel.Id);
                // This check runs last, so its message replaces any message set by an earlier
                // check. A NoRegistrationException thrown by the call above skips to the outer
                // catch.
                if (dto.Created.Date == DateTime.Now.Date)
                {
                    ViewBag.AllowSave = false;
                    ViewBag.ErrorMsg = "浆员今日已建蛋白电泳血样，不能采蛋白电泳血样";
                }
            }
            catch (CALNELIA.Utility.Exception.NoRegistrationException)
            {
            }
            #endregion

            model.Archive = archiveModel;
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Save(BloodSampleDisplayModel model)
        {
            // Without a donor nothing is saved and Create opens with no identifiers.
            if (model.ArchiveId == Guid.Empty)
            {
                return RedirectToAction("Create");
            }
            // The collect date comes from the form, while the operator, department and creator
            // come from the signed-in user. The state always starts as Register.
            BloodSampleDTO dto=new BloodSampleDTO
            {
                Archiveid=model.ArchiveId ,
                SampleType= SampleTypeEnum.Spep,
                CollectOperator=User.User.Name,
                CollectDeptName=User.User.DeptName,
                CollectOrgId=User.User.DeptCode,
                CollectDate=model.CollectDate,
                Created=DateTime.Now,
                SampleState= SampleStateEnum.Register,
                Creator=User.User.UserName,
                RegisterBranch=User.User.DeptName,
            };
            BloodSampleDTO sampleDTO= ServiceManagerFactory.CreateSamplingService(UserGuid).CreateSpepSample(dto);
            // The service signals failure by returning null. Both outcomes go back to Create with
            // a message in TempData.
            if (sampleDTO == null)
            {
                TempData["SaveSpepSample"] = "保存失败";
                return RedirectToAction("Create");
            }
            TempData["SaveSpepSample"] = "保存成功";
            return RedirectToAction("Create");
        }

        #endregion

        #region 血样信息


        public ActionResult Info(Guid id)
        {
            BloodSampleModel data = new BloodSampleModel();
            try
            {
                // A missing sample throws SampleNotFoundException and goes to the catch below.
                BloodSampleDTO model = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSpepSample(id);
                data = ModelTransfer.BloodSpepSampleTransfer(model);
            }
            catch (CALNELIA.Utility.Exception.SampleNotFoundException)
            {
                ViewBag.ErrorMsg = "数据获取错误";
                // An empty archive is set so the view can still render when the sample is missing.
                data.Archive = new ArchiveModel();
            }
            return View(data);
        }
        #endregion

        /// <summary>
        /// Overrides the base controller's ViewPower with the permission name for viewing
        /// electrophoresis samples.
        /// </summary>
        public override string ViewPower
        {
            get { return "SpepSamplingView"; }
        }
    }
}
