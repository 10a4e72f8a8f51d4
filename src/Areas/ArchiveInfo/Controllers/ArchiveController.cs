/*
 * Serves a donor-archive lookup page and the JSON lists that fill in its record history. Four view
 * actions find one archive and render the "Index" view, putting the view name and date range into
 * ViewBag: Index, Create (ID number or plasma card), Info (archive id) and
 * GetInfoBySampleIdOrSupplyNum. Each archive DTO is converted with ModelTransfer.ArchiveTransfer.
 * The JSON actions take the archive Id plus optional From/To bounds and call one service per
 * record type, built through ServiceManagerFactory with the current UserGuid. Each projects its
 * DTOs into anonymous objects with dates as yyyy-MM-dd and enums as descriptions. The actions read
 * no fields of their own and each builds its own service, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Service;
using CALNELIA.DTO;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using CALNELIA.Utility;
using CALNELIA.Redis;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.ArchiveInfo.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.BloodTest.Models;

namespace CALNELIA.Web.Areas.ArchiveInfo.Controllers
{
    public partial class ArchiveController : BaseController
    {
        /// <summary>
        /// Name reported to BaseController through this override. It is a fixed key and does not
        /// depend on the request or the user.
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "ArchiveManageInfo";
            }
        }

        //
        // GET: /ArchiveInfo/Archive/

        public ActionResult Index()
        {
            // Empty model with ShowReturn off, so the page opens with no archive loaded. Create
            // and GetInfoBySampleIdOrSupplyNum fall back to this same state when nothing is found.
            return View("Index", new ArchiveModel() { ShowReturn = false });
        }

        /// <summary>
        /// 查询档案
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Create(ArchiveInfoQueryModel model)
        {
            try
            {
                // ViewName and the From/To range are put into ViewBag before any lookup. The view
                // therefore still gets them when the archive is not found and the empty model is
                // rendered after the catch.
                ViewBag.ViewName = "Create";
                ViewBag.From = model.From;
                ViewBag.To = model.To;
                // When the query is not Valid, no service is created and the method falls through
                // to the empty model without setting an error message.
                if (model.Valid)
                {
                    IArchiveService archiveService = ServiceManagerFactory.CreateArchiveService(this.UserGuid);
                    ArchiveModel resultModel = new ArchiveModel();
                    // ValidId takes precedence: if both the ID number and the plasma card are
                    // valid, only the ID number is searched. If Valid is true but neither flag is
                    // set, resultModel stays the fresh empty ArchiveModel and is rendered like a
                    // found archive.
                    if (model.ValidId)
                    {
                        resultModel = ModelTransfer.ArchiveTransfer(archiveService.GetArchiveByIdNum(model.IdNum));
                    }
                    else if (model.ValidPlasma)
                    {
                        resultModel = ModelTransfer.ArchiveTransfer(archiveService.GetArchiveByPlasmaCard(model.PlasmaCard));
                    }
                    resultModel.ShowReturn = false;
                    return View("Index", resultModel);
                }
            }
            catch (ArchiveNotFoundException)
            {
                // Only ArchiveNotFoundException becomes this message. Any other exception from the
                // service or from the transfer leaves the action unhandled here.
                ViewBag.ErrorMsg = "没有找到相关档案。";
            }
            return View("Index", new ArchiveModel() { ShowReturn = false });
        }

        /// <summary>
        /// 通过浆员ID,获取浆员档案信息
        /// </summary>
        /// <param name="model">查询参数</param>
        /// <returns></returns>
        public ActionResult Info(ArchiveInfoQueryModel model)
        {
            
            try
            {
                ViewBag.From = model.From;
                ViewBag.To = model.To;
                ViewBag.ViewName = "Info";
                IArchiveService s = ServiceManagerFactory.CreateArchiveService(this.UserGuid);
                // model.Id is the archive's own key, unlike Create, which searches by ID number or
                // plasma card.
                ArchiveModel result = ModelTransfer.ArchiveTransfer(s.GetArchiveByArchiveId(model.Id));

                
                // ShowReturn, ShowReadIc and ShowReadId are switched off and HistoryBack is
                // switched on for an archive opened by id.
                result.ShowReturn = false;
                result.HistoryBack = true;
                result.ShowReadIc = false;
                result.ShowReadId = false;
                return View("Index", result);
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "没有找到相关档案。";
            }
            // The not-found fallback differs from the success path. ShowReturn is true here but
            // false on success, while HistoryBack is true in both.
            return View("Index", new ArchiveModel() { ShowReturn = true, HistoryBack = true });
        }
        /// <summary>
        /// 通过样本号获取浆员档案
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult GetInfoBySampleIdOrSupplyNum(ArchiveInfoQueryModel model)
        {
            try
            {
                // The raw search text is put back into ViewBag first, so the form keeps it whether
                // or not an archive is found.
                ViewBag.SampleNumOrSupplyNum = model.SampleNumOrSupplyNum;
                ViewBag.ViewName = "GetInfoBySampleIdOrSupplyNum";
                // Blank or whitespace-only input skips the lookup, and in that case the From/To
                // range is not copied into ViewBag.
                if (!string.IsNullOrWhiteSpace(model.SampleNumOrSupplyNum))
                {
                    ViewBag.From = model.From;
                    ViewBag.To = model.To;
                    ArchiveModel resultModel;
                    // Length alone picks the search: more than 9 characters is treated as a supply
                    // number, 9 or fewer as a sample number. For example, a 10-character value
                    // goes to GetArchiveBySupplyNum and a 9-character value to
                    // GetArchiveBySampleNum. No other format check is made.
                    if (model.SampleNumOrSupplyNum.Length > 9)
                    {
                        CALNELIA.DTO.Plasma.PersonalInfo.ArchiveDTO dto = ServiceManagerFactory.CreateArchiveService(this.UserGuid).GetArchiveBySupplyNum(model.SampleNumOrSupplyNum);
                        resultModel = ModelTransfer.ArchiveTransfer(dto);
                    }
                    else
                    {
                        CALNELIA.DTO.Plasma.PersonalInfo.ArchiveDTO dto = ServiceManagerFactory.CreateArchiveService(this.UserGuid).GetArchiveBySampleNum(model.SampleNumOrSupplyNum);
                        resultModel = ModelTransfer.ArchiveTransfer(dto);
                    }
                    // Unlike Create and Info, a found archive here is shown with ShowReturn on.
                    resultModel.ShowReturn = true;
                    return View("Index", resultModel);
                }

            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "没有找到相关档案。";
            }
            return View("Index", new ArchiveModel() { ShowReturn = false });
        }

        /// <summary>
        /// 获取献浆信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult Registrations(ArchiveInfoQueryModel input)
        {
            // From and To are handed to the service as they arrive, null included; only Plasmas
            // substitutes defaults for missing bounds.
            IList<RegistrationDTO> results = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationByArchiveId(input.Id, input.From, input.To);
            // RegisterType is held as a number and cast to PlasmaTypeShortNameEnum only to get its
            // description. FingerIgnore is sent as the Chinese yes/no text rather than as a
            // boolean.
            var jsonResults = results.Select(m => new
            {
                SupplyNum = m.SupplyNum,
                RegisterType = ((PlasmaTypeShortNameEnum)m.RegisterType).ToDescription(),
                Operator = m.Creator,///备档检前登记人
                RegisterBranchCode = m.RegisterBranchCode,///献浆登记机构编号
                RegisterBranch = m.RegisterBranch,
                Status = m.Status,
                XRayResult = m.XRayResult.ToDescription(),//检查结论 
                MedicalHistoryResult = m.MedicalHistoryResult.ToDescription(),//病史(问诊)结论
                ExamResult = m.ExamResult.ToDescription(),//体检结论
                BloodTestResult = m.BloodTestResult.ToDescription(),//血液检验结论
                FingerValidated = m.FingerValidated.ToDescription(),//指纹比对结论
                ValidationResult = m.ValidationResult.ToDescription(),//初筛结论(初筛)
                DateCollected = m.DateCollected.ToDateString("yyyy-MM-dd"),
                FingerIgnore = m.FingerIgnore ? "是" : "否",
                FingerIgnoreRemark = m.FingerIgnoreRemark
            });
            // AllowGet is needed because MVC refuses JSON responses to GET requests by default.
            // The Select above is lazy and runs only when the result is serialized.
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 体检
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult Exams(ArchiveInfoQueryModel input)
        {
            // Exam records come from the physical-examination service, the same one XRays and
            // MedicalRecords use. Numeric measurements and HB pass through as stored; the organ
            // checks and Result become descriptions.
            IList<PhysicalExamRecordDTO> results = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetPhysicalExamRecordsByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                Weight = m.Weight,//体重
                Temperature = m.Temperature,//体温
                Pulse = m.Pulse,//脉搏
                SBP = m.SBP,//收缩压
                DBP = m.DBP,//舒张压
                CardioPulmonary = m.CardioPulmonary.ToDescription(),//心肺检测
                Hepatolienal = m.Hepatolienal.ToDescription(),//肝脾检测
                Skin = m.Skin.ToDescription(),//皮肤检查
                ENT = m.ENT.ToDescription(),//五官检查
                Limbs = m.Limbs.ToDescription(),//四肢
                others = m.others,//其他检查结果
                Created = m.Created.ToDateString("yyyy-MM-dd"),
                DateCollected = m.DateCollected.ToDateString("yyyy-MM-dd"),
                Doctor = m.Doctor,//检查医师
                PermittedDoctor = m.PermittedDoctor,//体检医师
                Result = m.Result.ToDescription(),//体检结果
                CreatedOrgId = m.CreatedOrgId,
                CreatedOrg = m.CreatedOrg,
                RegisterBranchCode = m.RegisterBranchCode,///献浆登记机构编号
                RegisterBranch = m.RegisterBranch,///献浆登记机构
                ExpireDate = m.ExpireDate,
                Status = m.Status,
                Updated = m.Updated.ToDateString("yyyy-MM-dd"),
                RejectReason = m.RejectReason,
                HB = m.HB
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// X光
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult XRays(ArchiveInfoQueryModel input)
        {
            // ExpireDate and Updated are sent as raw values rather than yyyy-MM-dd strings, so the
            // client gets the JSON serializer's own date format for them.
            IList<XRayRecordDTO> results = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetXRayRecordsByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                CheckDate = m.CheckDate.ToDateString("yyyy-MM-dd"),//检查日期
                Created = m.Created.ToDateString("yyyy-MM-dd"),//登记日期
                FileName = m.FileName,//文档名称
                Doctor = m.Doctor,//阅片医师
                Content = m.Content,//图像所见
                Diagnose = m.Diagnose,//诊断意见
                Result = m.Result.ToDescription(),//检查结论
                RegisterBranchCode = m.RegisterBranchCode,///献浆登记机构编号
                RegisterBranch = m.RegisterBranch,///献浆登记机构
                ExpireDate = m.ExpireDate,
                Status = m.Status,
                ExamineOrgId = m.ExamineOrgId,
                ExamineOrg = m.ExamineOrg,
                Updated = m.Updated,
                Quote = m.Quote,
                ImageUrl = m.ImageUrl
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 病史
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult MedicalRecords(ArchiveInfoQueryModel input)
        {
            // Unlike the X-ray list, ExpireDate and Updated are formatted here, and Status is
            // turned into its description.
            IList<MedicalRecordDTO> results = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetMedicalRecordsByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                Created = m.Created.ToDateString("yyyy-MM-dd"),//监测日期
                DateCollected = m.DateCollected.ToDateString("yyyy-MM-dd"),
                Doctor = m.Doctor,//检查医师
                Result = m.Result,//问诊结果
                CreatedOrgid = m.CreatedOrgid,//监测单位 
                ImageUrl = m.ImageUrl,//图像
                ExpireDate = m.ExpireDate.ToDateString("yyyy-MM-dd"),//有效期至
                Status = m.Status.ToDescription(),//记录状态
                Remark = m.Remark,//备注
                Updated = m.Updated.ToDateString("yyyy-MM-dd"),//修改日期
                BranchCode = m.BranchCode//献浆点编码
            });

            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 血液检验查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult BloodTests(ArchiveInfoQueryModel input)
        {

            // Fixed list of supply numbers, consulted only when companyPlan is 2. A row whose
            // supply number appears here gets '-' for Hbv. Contains compares whole strings
            // exactly, scanning the array once per row.
            var filterF = new string[] { "4402807305211129", "4402804961211207", "4402802708211209", "4402805758211209", "4402807650211209", "4402807943211209", "4402807530211209", "4402803773211211", "4402806885211211", "4402803382211212", "4402805933211212", "4402805796211212", "4402807642211212", "4402806566211212", "4402807643211212", "4402803533211213", "4402800715211213", "4402802912211213", "4402807199211213", "4402806986211214", "4402801224211214", "4402805598211216", "4402807072211216", "4402800080211216", "4402804802211218", "4402800235211219", "4402807038211219", "4402800773211219", "4402804962211219", "4402800175211219", "4402806816211220", "4402802555211220", "4402805823211220", "4402807879211220", "4402807816211221", "4402803080211221", "4402807837211221", "4402807613211221", "4402804406211223", "4402804581211223", "4402803141211225", "4402805573211226", "4402807830211227", "4402807796211228", "4402807718211228", "4402807228211230", "4402805201211230", "4402806887220101", "4402807969220101", "4402807298220101", "4402102905220109", "4402102209220109", "4402100216220109", "4402100017211213" };
            // Every row's BloodSample.Registration is read by the projection for the branch
            // columns, not only for the plan-2 Hbv check.
            IList<BloodTestResultDTO> results = ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResultListByArchiveId(input.Id, input.From, input.To);
            // This boolean decides the Hiv column. When true, the raw Hiv field becomes '+' for
            // Positive and '-' for anything else. When false, HivForNoCall is sent through
            // Getextraresultinterface instead.
            var showHivRealState = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.FingerPrintInterfaceAlwaysValidate);//是否启用HIV真实状态
            // The company name from configuration picks the plan. Only DordavexBloodCenter (1) and
            // SolsavoBloodCenter (2) are named; every other company falls to 3. The starting
            // value of -1 is always overwritten before use.
            var companyPlan = -1;
            switch (ConfigHelper.CompanyName)
            {
                case CompanyNameEnum.DordavexBloodCenter:
                    companyPlan = 1;
                    break;
                case CompanyNameEnum.SolsavoBloodCenter:
                    companyPlan = 2;
                    break;
                default:
                    companyPlan = 3;
                    break;
            }
            // Hbv under plan 2: a filterF supply number gives '-'; otherwise Positive gives '+'
            // and any other value '-'. Plans 1 and 3 both use Getextraresultinterface, so they
            // produce the same Hbv output, and companyPlan touches no other column. TIN and
            // RackNum become an empty string when null; otherwise they are converted to int and
            // passed to ToD2.
            var jsonResults = results.Select(m => new
            {
                Id = m.Id,
                Hbv = (companyPlan == 2) ? (filterF.Contains(m.BloodSample.Registration.SupplyNum) ? "-" :
                ((m.Hbv == ExtraResultInterfaceEnum.Positive) ? "+" : "-")) : Getextraresultinterface(m.Hbv),
                Hcv = Getextraresultinterface(m.Hcv),
                Hiv = showHivRealState ? ((m.Hiv == ExtraResultInterfaceEnum.Positive) ? "+" : "-") : Getextraresultinterface(m.HivForNoCall),
                Trep = Getextraresultinterface(m.Trep),
                AntiHav = Getextraresultinterface(m.AntiHav),
                dhav = Getextraresultinterface(m.DHav),
                Hbsag = GetHbsag(m),
                Hbsab = m.Hbsab.ToDescription(),
                HbcIgm = m.HbcIgm.ToDescription(),
                ALT = m.ALT.ToDescription(),
                TP = m.TP.ToDescription(),
                Syphilis = GetSyphilis(m),
                TestDate = m.TestDate.ToDateString("yyyy-MM-dd"),
                Result = m.Result.ToDescription(),
                DataGetTime = m.DataGetTime.ToDateString("yyyy-MM-dd"),
                BloodTestResultId = m.BloodTestResultId,
                BloodSampleId = m.BloodSampleId,
                PackNum = m.PackNum,
                Deleted = m.Deleted,
                TIN = m.TIN != null ? Convert.ToInt32(m.TIN).ToD2() : string.Empty,
                Operator = m.Operator,
                RegisterBranchCode = m.BloodSample.Registration.RegisterBranchCode, //登记点编号
                RegisterBranch = m.BloodSample.Registration.RegisterBranch, //登记点
                RackCoord = m.RackCoord,
                RackNum = m.RackNum != null ? Convert.ToInt32(m.RackNum).ToD2() : string.Empty,
                speedData = m.speedData,
                speedPerformDate = m.speedPerformDate
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 血浆卡查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult Plasmas(ArchiveInfoQueryModel input)
        {
            // Unlike the other lists, missing bounds are replaced here: a null From becomes
            // DateTime.MinValue and a null To becomes the current time. The archive Id is passed
            // as the last argument.
            IList<PlasmaDTO> results = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmasByArchiveId(
                        input.From.HasValue ? input.From.Value : DateTime.MinValue, input.To.HasValue ? input.To.Value : DateTime.Now, input.Id);

            #region 计算距离桩（间隔天）
            // MinValue means no earlier donation has been seen yet, so the first record in date
            // order gets a null gap instead of a number.
            var lastDate = DateTime.MinValue;
            // Records are walked oldest first, and each gap is written in whole calendar days
            // since the previous collection. Date strips the time of day, so only calendar days
            // count. For example, collections on day 3 and day 17 of a month give null, then 14;
            // two on the same day give 0.
            foreach (var p in results.OrderBy(p => p.DateCollected))
            {
                if (lastDate.Equals(DateTime.MinValue))
                    p.SpaceDays = null;
                else
                    p.SpaceDays = ((DateTime)p.DateCollected).Date.Subtract(lastDate.Date).Days;
                // The records are updated in place through their references, so the SpaceDays
                // written here appear in the projection below, even though that projection keeps
                // the service's original order.
                lastDate = (DateTime)p.DateCollected;
            }
            #endregion
           
            // ReweightDate, PaidDate and PackDate become null when missing instead of a formatted
            // string. BoxNum is null without a package, and PackageOrderNum is null without an
            // order number. IsPaid is sent as the Chinese paid/unpaid text.
            var jsonResults = results.Select(m => new
            {
                SupplySn = m.SupplySn,
                CollectedVolume = m.CollectedVolume,
                ReweightVolume = m.ReweightVolume,
                Created = m.Created.ToDateString("yyyy-MM-dd"),
                DateCollected = m.DateCollected.ToDateString("yyyy-MM-dd"),
                Creator = m.Creator,//采浆工
                CollectedBranchCode = m.CollectedBranchCode,///献浆登记机构编号
                CollectedBranch = m.CollectedBranch,///采浆机构
                AnticoagulantDosage = m.AnticoagulantDosage,
                ExtracorporealCirculationBloodVolume = m.ExtracorporealCirculationBloodVolume,
                CirculationTimes = m.CirculationTimes,//循环台次
                AnticoagulantBatch = m.AnticoagulantBatch,
                SuppliesBatch = m.SuppliesBatch,//耗材批 
                ReweightDate = m.ReweightDate.HasValue ? m.ReweightDate.GetValueOrDefault().ToDateString("yyyy-MM-dd") : null,
                ReweightOperator = m.ReweightOperator,//复称员
                ReweightBranchCode = m.ReweightBranchCode,//复称登记点编号
                ExpiredDate = m.ExpiredDate,//有效期至
                PlasmaType = ((PlasmaTypeShortNameEnum)m.PlasmaType).ToDescription(),
                IsPaid = m.IsPaid ? "已付" : "未付",
                PaidDate = m.PaidDate.HasValue ? m.PaidDate.GetValueOrDefault().ToDateString("yyyy-MM-dd") : null,
                BloodLocation = ((m.BloodLocation).ToDescription()),//血浆去向
                BloodStatus = m.BloodStatus1.ToDescription(),
                Updated = m.Updated,
                QuarantineStatus = m.QuarantineStatus.ToDescription(),//隔离状态
                TestResult = m.TestResult.ToDescription(),//检验结果
                BloodTestResultId = m.BloodTestResultId,//id
                PackageId = m.PackageId,//id
                PackNum = m.PackNum,
                Deleted = m.Deleted,
                PackDate = m.PackDate.HasValue ? m.PackDate.GetValueOrDefault().ToDateString("yyyy-MM-dd") : null,//包装日期
                Packer = m.Packer,//包装员
                BloodTestResult = m.BloodTestResult,//检测结果
                BoxNum = m.Package != null ? m.Package.BoxNo : null,//箱号
                PackageOrderNum = m.PackageOrderNum != null ? m.PackageOrderNum.ToString() : null,//箱内序号
                m.SpaceDays
            });

            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 监测信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult InjectInfos(ArchiveInfoQueryModel input)
        {
            // The second argument is fixed at -1 for every call from this action.
            IList<InjectInfoDTO> results = ServiceManagerFactory.CreateInjectInfoService(UserGuid).GetInjectInfoByArchiveId(input.Id, -1, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                InjectDate = m.InjectDate.ToDateString("yyyy-MM-dd"),//接种日期
                InjectType = m.Type.ToDescription(),//接种类型
                InjectTimes = m.InjectTimes,//次数
                Location = m.Location,//接种部位
                Vaccine = m.VaccineDto.Name,//疫苗名称
                Nurse = m.Nurse,//接种人员
            });

            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 记录
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult HBs(ArchiveInfoQueryModel input)
        {
            // HB is sent as its enum description, and SupplyNum keeps its own name in the output.
            IList<BloodSampleHBDTO> results = ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).GetBloodSampleHBListByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                CreateTime = m.Created.ToDateString("yyyy-MM-dd"),
                DateCollected = m.DateCollected.ToDateString("yyyy-MM-dd"),
                HB = m.HB.ToDescription(),//记录结果
                m.SupplyNum
            });

            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 血浆回退原因
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult Reasons(ArchiveInfoQueryModel input)
        {
            // RejectType is sent through ToString rather than ToDescription. A null Reason stays
            // null instead of being turned into text.
            IList<RejectPlasmaReasonDTO> results = ServiceManagerFactory.CreateRejectPlasmaReasonService(UserGuid).GetRejectPlasmaReasonByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(b => new
            {
                RejectType = b.RejectType.ToString(),
                CreateDate = b.Created.ToDateString("yyyy-MM-dd"),
                Reason = b.Reason == null ? null : b.Reason.ToString()
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 蛋白电泳查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult Speps(ArchiveInfoQueryModel input)
        {
            // Every sample returned yields exactly one output row, whether or not a Spep result
            // exists for it yet.
            IList<BloodsampleSpepDTO> results = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetSpepsByarchiveId(input.Id, input.From, input.To);
            IList<BloodSpepModel> models = new List<BloodSpepModel>();
            foreach (var m in results)
            {
                // A sample without a SpepResult gets a placeholder model with HasResult false,
                // built from the sample and its archive. The row can then still show the plasma
                // card, supply number and collection date.
                if (m.SpepResult == null)
                {
                    models.Add(new BloodSpepModel()
                    {
                        Archive = ModelTransfer.ArchiveTransfer(m.Sample.Archive),
                        HasResult = false,
                        Sample = ModelTransfer.BloodSampleTransfer(m.Sample, true),
                        SupplySn = m.Sample.Registration.SupplyNum
                    });
                }
                else
                {
                    // A sample with a result goes through BloodSpepTransfer, and only SupplySn is
                    // filled in here from the registration. The projection below reads Archive and
                    // Sample on both kinds of model.
                    var spepModel = ModelTransfer.BloodSpepTransfer(m.SpepResult);
                    spepModel.SupplySn = m.Sample.Registration.SupplyNum;
                    models.Add(spepModel);
                }
            }
            var jsonResults = models.Select(m => new
            {
                plasmaCard = m.Archive.PlasmaCard,
                SupplySn = m.SupplySn,
                SpepResult = m.SpepResult.ToDescription(),
                CheckDoc = m.CheckDoc,
                HasResult = m.HasResult,
                DateCollected = m.Sample.CollectDate.ToDateString("yyyy-MM-dd")
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 复测血样查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult RevisitSampleInfos(ArchiveInfoQueryModel input)
        {
            // Only samples of type RevisitBS are listed. ReceiveDate is passed through
            // Convert.ToDateTime before it is formatted.
            IList<BloodSampleDTO> results = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSamplesByArchiveIdAndSampleType(input.Id, SampleTypeEnum.RevisitBS, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                Created = m.Created.ToDateString("yyyy-MM-dd"),//创建日期
                SampleNum = m.SampleNum,//试管编号
                Receiver = m.Receiver,//接收人
                CollectOperator = m.CollectOperator,//采血员
                ReceiveDate = Convert.ToDateTime(m.ReceiveDate).ToDateString("yyyy-MM-dd"),//接收日期
            });

            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 心电查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult Electrocardiograms(ArchiveInfoQueryModel input)
        {
            // The output has the same fields as the XRays list, here from the electrocardiogram
            // service. ExpireDate and Updated are likewise left unformatted.
            IList<ElectrocardiogramDto> results = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).GetAllElectrocardiogramsByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                CheckDate = m.CheckDate.ToDateString("yyyy-MM-dd"),//检查日期
                Created = m.Created.ToDateString("yyyy-MM-dd"),//登记日期
                FileName = m.FileName,//文档名称
                Doctor = m.Doctor,//阅读医师
                Content = m.Content,//图像所见
                Diagnose = m.Diagnose,//诊断意见
                Result = m.Result.ToDescription(),//检查结论
                RegisterBranchCode = m.RegisterBranchCode,//献浆登记机构编号
                RegisterBranch = m.RegisterBranch,//献浆登记机构
                ExpireDate = m.ExpireDate,
                Status = m.Status,
                ExamineOrgId = m.ExamineOrgId,
                ExamineOrg = m.ExamineOrg,
                Updated = m.Updated,
                Quote = m.Quote,
                ImageUrl = m.ImageUrl
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 快检查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult QuickCheckResults(ArchiveInfoQueryModel input)
        {
            // Each quick-check marker, plus the overall Result and Status, is sent as an enum
            // description. SampleId and Doctor pass through as stored.
            IList<QuickCheckResultDto> results = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetResultListByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                SampleId = m.SampleId,
                BloodType = m.BloodType.ToDescription(),//血型
                ALT = m.ALT.ToDescription(),//谷丙转氨酶
                TP = m.TP.ToDescription(),//总蛋白
                HBsAg = m.HBsAg.ToDescription(),
                HCVAb = m.HCVAb.ToDescription(),//抗HCV
                HIVAb = m.HIVAb.ToDescription(),//抗HIV
                Syphilis = m.Syphilis.ToDescription(),//梅毒
                Created = m.Created.ToDateString("yyyy-MM-dd"),
                DateCollected = m.DateCollected.ToDateString("yyyy-MM-dd"),
                Doctor = m.Doctor,//检查医生
                RegisterBranchCode = m.RegisterBranchCode,//献浆登记机构编号
                RegisterBranch = m.RegisterBranch,//献浆登记机构
                Result = m.Result.ToDescription(),//检查结果
                Status = m.Status.ToDescription(),
                Updated = m.Updated.ToDateString("yyyy-MM-dd")
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 乙肝抗体注射查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult HBsAgAntibodyInjectList(ArchiveInfoQueryModel input)
        {
            // VaccineName is an enum here and is sent as its description. InjectInfos, by
            // contrast, reads the vaccine name from VaccineDto.Name.
            List<HBsAgAntibodyInjectDto> results = ServiceManagerFactory.CreateHBsAgAntibodyInjectService(UserGuid).GetListInfoByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                InjectDate = m.InjectDate.ToDateString("yyyy-MM-dd"),//接种日期
                Type = m.Type.ToDescription(),//接种类型
                InjectTimes = m.InjectTimes,//接种次数
                VaccineName = m.VaccineName.ToDescription(),//疫苗名称
                Nurse = m.Nurse,//接种人员
                Producer = m.Producer//生产厂家
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 乙肝抗体检测查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ActionResult HBsAgAntibodyRecordList(ArchiveInfoQueryModel input)
        {
            // Only the check date and the result description are sent; the record's other fields
            // stay on the server.
            List<HBsAgAntibodyRecordDto> results = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).GetListByArchiveId(input.Id, input.From, input.To);
            var jsonResults = results.Select(m => new
            {
                CheckDate = m.CheckDate.ToDateString("yyyy-MM-dd"),//检测日期
                HBsAgAntibodyResult = m.HBsAgAntibodyResult.ToDescription()//检测结果
            });
            return Json(jsonResults, JsonRequestBehavior.AllowGet);
        }
    }
}
