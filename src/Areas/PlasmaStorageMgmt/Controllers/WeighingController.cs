/*
 * Handles reweighing of plasma bags: listing bags, opening a bag for weighing or read-only
 * viewing, saving the reweighed volume, editing it afterwards, and creating extra electrophoresis
 * blood samples. Actions fetch DTOs through ServiceManagerFactory for the current UserGuid,
 * convert them with ModelTransfer, and pass data to views through ViewBag. Messages reach the page
 * after a redirect through TempData["ErrorMsg"]. The last operator name is kept in TempData under
 * "ReweightOperator" plus the user name: OnWeigh writes it and the weighing pages read it back.
 * Each save writes an operation log entry after it re-reads the stored plasma.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Controllers;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;


namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Controllers
{
    /// <summary>
    /// 称量控制器类
    /// </summary>
    public class WeighingController : WeighingBaseController
    {
        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="query">SupplySnQueryModel</param>
        /// <returns>ActionResult</returns>
        public ActionResult Index(SupplySnQueryModel query)
        {
            //权限已由继承类处理
            int totalCount;
            // Reads one page of bags (Offset, Limit) filtered by date range, supply serial number
            // and station; totalCount receives the full match count, which is used for paging.
            IList<PlasmaDTO> list = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaList(query.From, 
                query.To, query.Offset, query.Limit, out totalCount, query.SupplySn, query.Station);
            var result = new List<PlasmaModel>();
            // Both settings are read once, before the loop, and then copied onto each row that has
            // already been reweighed.
            bool ableRewight = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.AbleRewightPlasmaBagWhenInputError);
            bool ableModify = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.AbleModifyPlasmaAndWeighingInfoBeforePackaging);
            foreach (PlasmaDTO dto in list)
            {
                var item = ModelTransfer.PlasmaTransfer(dto, true,false);
                // Only bags with a recorded reweight get the edit flags. A volume of exactly 0.01
                // fails both this test and the < 0.01 test below, so it gets no flags but is still
                // routed to View.
                if (item.ReweightVolume > 0.01)
                {
                    item.AllowEditWeighPlasmaBag = ableRewight;
                    item.ModifyPlasmaAndWeighingInfoBeforePackaging = ableModify;
                }
                result.Add(item);
            }

            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            query.Total = totalCount;
            ViewBag.PlasmaList = result;
            ViewBag.QueryModel = query;
            // A search by serial number that matches exactly one bag skips the list. An unweighed
            // bag (volume below 0.01) opens the weighing page and a weighed one opens the
            // read-only View. Zero or several matches render the list.
            if (!string.IsNullOrWhiteSpace(query.SupplySn))
            {
                if (result.Count == 1)
                {
                    if (result.FirstOrDefault().ReweightVolume < 0.01)
                        return RedirectToAction("WeighPlasmaBag", new { plasmaId = result.FirstOrDefault().Id });
                    else
                        return RedirectToAction("View",new {plasmaid=result.FirstOrDefault().Id});
                }
                return View();
            }
            return View();
        }

        /// <summary>
        /// 血浆称量
        /// </summary>
        /// <returns></returns>
        public ActionResult WeighPlasma(string supplySn)
        {
            // Blank input is left as it is, so it still reaches GetPlasma and the not-found branch
            // below.
            if (!string.IsNullOrWhiteSpace(supplySn))
            {
                supplySn = supplySn.Trim();
            }
            // Set before the lookup so that both the found and the not-found page have the flag.
            ViewBag.NeedSpepSample=ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsWeightPlasmaBagNeedSpepSample);
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            PlasmaDTO plasmaDto;
            try
            {
                // The lookup is by serial number. Only NotFoundException is caught here; other
                // exceptions propagate.
                plasmaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplySn);
                if (plasmaDto.ReweightVolume < 0.01)
                {
                    var plasma = ModelTransfer.PlasmaTransfer(plasmaDto, true,false);
                    ViewBag.Archive = plasma.Registration.Archive;
                    plasma.ReweightOperator = User.User.Name;
                    bool import = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsUsePreWeightData);
                    if (import)
                    {
                        // TempData entries are removed once read, so the operator saved by the
                        // previous OnWeigh is reused only on the next weighing page.
                        if (!string.IsNullOrEmpty((string)TempData["ReweightOperator"+User.User.Name]))
                        {
                            plasma.ReweightOperator = (string) TempData["ReweightOperator" + User.User.Name];
                        }
                    }
                    return View("WeighPlasmaBag", plasma);
                }
                else
                   return RedirectToAction("View",new {plasmaid=plasmaDto.Id});
            }
            catch (CALNELIA.Utility.Exception.NotFoundException)
            {
                // An empty model with an empty registration and archive lets the weighing page
                // render without a bag.
                var plasma = new PlasmaModel();
                plasma.Registration=new RegistrationModel();
                ViewBag.Archive = new ArchiveModel();
                // An error message appears only when a serial number was actually entered. An
                // empty search gives the blank form, with BloodSampleId set to Guid.Empty.
                if (!string.IsNullOrWhiteSpace(supplySn))
                {
                    ViewBag.ErrorMsg = "查询不到此血浆袋";
                }
                else
                {
                    plasma.Registration.BloodSampleId = Guid.Empty;
                }
                return View("WeighPlasmaBag",plasma);
            }
        }

        /// <summary>
        /// 称量血浆袋
        /// </summary>
        /// <returns></returns>
        public ActionResult WeighPlasmaBag(Guid plasmaId)
        {
            // Same preparation as the found branch of WeighPlasma, but looked up by Id. This is
            // the redirect target after saves.
            var plasmaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasmaId);
            var plasma = ModelTransfer.PlasmaTransfer(plasmaDto, true,false);
            plasma.ReweightOperator = User.User.Name;
            // When pre-weigh data is enabled, the operator from the last save replaces the current
            // user's name as the default.
            bool import = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsUsePreWeightData);
            if (import)
            {
                if (!string.IsNullOrEmpty((string)TempData["ReweightOperator"+User.User.Name]))
                {
                    plasma.ReweightOperator = (string)TempData["ReweightOperator" + User.User.Name];
                }
            }
            ViewBag.Archive = plasma.Registration.Archive;
            ViewBag.NeedSpepSample = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsWeightPlasmaBagNeedSpepSample);
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View("WeighPlasmaBag", plasma);
        }

        /// <summary>
        /// Opens the edit form for an existing reweight, with the current user as the default
        /// operator.
        /// </summary>
        public ActionResult EditWeighPlasmaBag(Guid plasmaId)
        {
            var plasmaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasmaId);
            var plasma = ModelTransfer.PlasmaTransfer(plasmaDto, true,false);
            plasma.ReweightOperator = User.User.Name;
            ViewBag.Archive = plasma.Registration.Archive;
            return View(plasma);
        }

        public ActionResult EditWeightPlasmaBagSave(PlasmaModel plasma)
        {
            // The stored values are read before the update so the log can show old -> new for the
            // operator and the volume.
            var plasmaOri = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasma.Id);
            TempData["ErrorMsg"] = "修改成功";
            float oldData = plasma.ReweightVolume;
            // Requires a non-null ReweightOperator; Trim on null throws before anything is saved.
            plasma.ReweightOperator = plasma.ReweightOperator.Trim();
            ServiceManagerFactory.CreatePlasmaService(UserGuid).UpdateWeightPlasmaBagPlasmaInfo(
                ModelTransfer.PlasmaTransfer(plasma));
            // Re-reads after the update so the log records what was actually stored, not what was
            // posted.
            var data = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasma.Id);
            var logService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
            var logDto = logService.GetLogOptionDto(SysOptionLogTypeEnum.血袋复称信息修改, false);
            logDto.LogContent = string.Format("账号{0}在{1}修改了血袋复称信息，修改信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，复称人：{6} ->{7}，复称量：{8} ->{9}】", User.UserName, DateTime.Now.ToString(), data.Registration.Archive.PersonalInfo.IDNum, data.Registration.Archive.PersonalInfo.Name, data.Registration.Archive.PlasmaCard, data.SupplySn, plasmaOri.ReweightOperator, data.ReweightOperator, plasmaOri.ReweightVolume, data.ReweightVolume);
            logService.CreateSysOptionLog(logDto);
            return RedirectToAction("Index");
        }
        /// <summary>
        /// 保存称重数据，写入数据库
        /// </summary>
        /// <param name="plasma"></param>
        /// <returns></returns>
        public ActionResult OnWeigh(PlasmaModel plasma)
        {
            IPackagingService packagingService = ServiceManagerFactory.CreatePackagingService(UserGuid);
            // When this setting is on, an electrophoresis sample is created before the weight is
            // saved, but only if the sampling service reports that this serial number needs one.
            bool NeedSpepSample = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsSpepSampleStatusNeedConfirm);
            if (NeedSpepSample)
            {
                // The serial number comes from Registration.SupplyNum; it must be non-null because
                // Trim is called on it.
                var supplySn = plasma.Registration.SupplyNum;
                supplySn = supplySn.Trim();
                if (ServiceManagerFactory.CreateSamplingService(UserGuid).NeedNewBloodSpep(supplySn))
                {
                    SaveSpepSampleDto(supplySn);
                }
            }
            
            // The path that saves with a blood sample is used only when the setting is on and the
            // configured company is ZYPH; every other case takes the plain OnWeigh path.
            if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.SaveWeightWithBloodSample) 
                && ConfigHelper.CompanyName == CompanyNameEnum.ZYPH)
            {
                var plasmaDto = ModelTransfer.PlasmaTransfer(plasma);
                bool isOk = packagingService.OnWeighWithSample(plasmaDto,User.User.Name,User.User.DeptCode,User.User.DeptName);
                if (!isOk)
                {
                    TempData["ErrorMsg"] = "保存失败";
                    return RedirectToAction("WeighPlasmaBag", new { plasmaId=plasma.Id });
                }
                TempData["ErrorMsg"] = "保存成功";
            }
            else
            {
                var plasmaDto = ModelTransfer.PlasmaTransfer(plasma);
                bool poorMatch = false;
                // poorMatch is filled by the packaging service. On failure the user is sent back
                // to the same bag's weighing page with the failure message.
                bool isOk = packagingService.OnWeigh(plasmaDto,User.User.Name,User.User.DeptCode,User.User.DeptName,out poorMatch);
                if (!isOk)
                {
                    TempData["ErrorMsg"] = "保存失败";
                    return RedirectToAction("WeighPlasmaBag", new { plasmaId=plasma.Id });
                }

                TempData["ErrorMsg"] = "保存成功";
                // If poorMatch is false and the registration already holds a blood sample id, the
                // success message is extended to say a valid blood sample exists.
                if (!poorMatch)
                {
                    var registrationService = ServiceManagerFactory.CreateRegistrationService(UserGuid);
                    var entity = registrationService.GetRegistration(plasmaDto.SupplySn);
                    if (entity.BloodSampleId.HasValue)
                    {
                        TempData["ErrorMsg"] = "保存成功" + "\r\n已存在有效血样，不需要采血辫";
                    }
                }
            }
            // Both save paths end here. The stored record is re-read so the log shows the saved
            // operator and volume.
            var plasmaDto2 = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasma.Id);
            var logService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
            var logDto = logService.GetLogOptionDto(SysOptionLogTypeEnum.血袋复称, false);
            logDto.LogContent = string.Format("账号{0}在{1}进行了血袋复称，复称信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，复称人：{6}，复称量：{7}】", User.UserName, DateTime.Now.ToString(),plasmaDto2.Registration.Archive.PersonalInfo.IDNum,plasmaDto2.Registration.Archive.PersonalInfo.Name,plasmaDto2.Registration.Archive.PlasmaCard, plasmaDto2.SupplySn, plasmaDto2.ReweightOperator, plasmaDto2.ReweightVolume);
            logService.CreateSysOptionLog(logDto);
            // Remembers this operator so the next WeighPlasmaBag or WeighPlasma page can prefill
            // it.
            TempData["ReweightOperator"+User.User.Name] = plasma.ReweightOperator;
            return RedirectToAction("WeighPlasmaBag", new { plasmaId=plasma.Id });
        }

        /// <summary>
        /// 创建样本
        /// </summary>
        /// <param name="plasma"></param>
        /// <returns></returns>
        public ActionResult CreateSample(PlasmaModel plasma)
        {
            // Branch name and code always come from the current user. The operator is kept from
            // the form unless it is empty.
            plasma.ReweightBranch = User.User.DeptName;
            if (string.IsNullOrEmpty(plasma.ReweightOperator))
            {
                plasma.ReweightOperator = User.User.Name;
            }
            plasma.ReweightBranchCode = User.User.DeptCode;
            IPackagingService packagingService = ServiceManagerFactory.CreatePackagingService(UserGuid);
            bool isOk = packagingService.CreateSample(plasma.Id, plasma.ReweightOperator
                , plasma.ReweightBranchCode, plasma.ReweightBranch);
            TempData["ErrorMsg"] = isOk ? "新建成功" : "新建失败";
            return RedirectToAction("Index");
        }

        /// <summary>
        /// 电泳状态补样（异浆）
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateSpepSample(string supplyNum)
        {
            // Returns the need-check as a JSON boolean and allows GET. A null supplyNum throws on
            // Trim.
            supplyNum = supplyNum.Trim();
            bool need=ServiceManagerFactory.CreateSamplingService(UserGuid).NeedNewBloodSpep(supplyNum);
            return Json(need,JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 电泳补样
        /// </summary>
        /// <returns></returns>
        public ActionResult SaveSpepSample(string supplySn)
        {
            // The bag is looked up first only to get its Id for the redirect. SaveSpepSampleDto
            // looks it up again itself.
            var plasma=ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplySn);
            var result=SaveSpepSampleDto(supplySn);
            TempData["ErrorMsg"] = result != null ? "电泳补样血样成功" : "电泳补样失败";
            return RedirectToAction("WeighPlasmaBag",new {plasmaId=plasma.Id});
        }
        /// <summary>
        /// 电泳补样
        /// </summary>
        /// <returns></returns>
        public ActionResult AddSpepSample(string supplySn)
        {
            // Same as SaveSpepSample, but returns to the list page instead of the bag's weighing
            // page.
            var plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplySn);
            var result = SaveSpepSampleDto(supplySn);
            TempData["ErrorMsg"] = result != null ? "电泳补样血样成功" : "电泳补样失败";
            return RedirectToAction("Index", new { plasmaId = plasma.Id });
        }


        /// <summary>
        /// Builds a pooled sample in the Ready state for the bag's archive and registration. The
        /// current user is both collector and receiver, and created, updated and collect times are
        /// all set to now. Callers treat a null result as failure.
        /// </summary>
        public CALNELIA.DTO.Plasma.BloodSampleMgmt.BloodSampleDTO SaveSpepSampleDto(string supplySn)
        {
            var sampleModel = new Sampling.Models.BloodSampleDisplayModel();
            var plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplySn);
            sampleModel.Updated = DateTime.Now;
            sampleModel.Created = DateTime.Now;
            sampleModel.SampleState = SampleStateEnum.Ready;
            sampleModel.CollectOrgId = User.User.DeptCode;
            sampleModel.CollectDeptName = User.User.DeptName;
            sampleModel.CollectOperator = User.User.Name;
            sampleModel.SampleType = SampleTypeEnum.Pooled;
            sampleModel.CollectDate = DateTime.Now;
            sampleModel.ArchiveId = plasma.Registration.Archive.Id;
            sampleModel.Receiver = User.User.Name;
            sampleModel.ReceiveDeptId = User.User.DeptId;
            sampleModel.ReceiveDeptName = User.User.DeptName;
            sampleModel.RegistrationId = plasma.Registration.Id;

            var sampleService = ServiceManagerFactory.CreateSamplingService(UserGuid);
            CALNELIA.DTO.Plasma.BloodSampleMgmt.BloodSampleDTO sampleDto = ModelTransfer.BloodSampleTransfer(sampleModel);
            // If the transfer produces a revisit DTO, the current user is also recorded as its
            // collector.
            if (sampleDto is CALNELIA.DTO.Plasma.BloodSampleMgmt.BloodSampleRevisitDTO)
            {
                ((CALNELIA.DTO.Plasma.BloodSampleMgmt.BloodSampleRevisitDTO) sampleDto).RevistCollecter = User.User.Name ;
            }
            var result=sampleService.CreateSample(sampleDto);
            return result;
        }
        /// <summary>
        /// Gives WeighingBaseController the permission name "Weighing"; Index relies on the base
        /// class for permission checks.
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "Weighing";
            }
        }

        /// <summary>
        /// Read-only page for a bag that has already been weighed, reached from Index or
        /// WeighPlasma when the reweight volume is not below 0.01.
        /// </summary>
        public ActionResult View(Guid plasmaid)
        {
            var plasmaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasmaid);
            var plasma = ModelTransfer.PlasmaTransfer(plasmaDto, true,false);
            ViewBag.Archive = plasma.Registration.Archive;
            ViewBag.NeedSpepSample = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsWeightPlasmaBagNeedSpepSample);
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            // The PlasmaModel argument selects MVC's View(object model) overload, not this action.
            return View(plasma);
        }
    }
}
