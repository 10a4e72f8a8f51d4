/*
 * Handles plasma quick-freeze records: a paged list, a detail view, recording the freeze-out time,
 * and creating new records. Create looks up a plasma by supply number, checks that it has been
 * reweighed and is not in a blocked status, then fills in archive and registration data for the
 * view. Save then stores a new record under that registration Id and refuses duplicates. Messages
 * pass between requests through TempData["ErrorMsg"], and SaveAutoRedirect picks the next page
 * from a continuous-entry setting. Each action builds a fresh service through
 * ServiceManagerFactory with the current UserGuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Controllers
{
    public class QuickFreezeController : BaseController
    {
        /// <summary>
        ///权限Key权限名指的是服务器权限表中的权限点
        /// </summary>
        public override string ViewPower
        {
            get { return "QuickFreezeView"; }
        }
        
        public ActionResult Index(QuickFreezeQueryModel query)
        {
            // The service fills this out parameter with the total match count, which is copied
            // into the query model for the pager.
            int total;
            // 分页查询出所有的速冻信息
            var quickFreezeList = ServiceManagerFactory.CreateQuickFreezeService(UserGuid)
                .GetAllQuickFreezes(query.CrteriaStr, query.From, query.To, query.Offset, query.Limit, out total);

            var quickFreezeInfoModels = new List<QuickFreezeInfoModel>();
            foreach(var quickFreezeDto in quickFreezeList){
                var quickFreezeInfoModel = ModelTransfer.QuickFreezeInfoTransfer(quickFreezeDto);
                quickFreezeInfoModels.Add(quickFreezeInfoModel);
            }

            query.Total = total;
            
            // Sorting applies only to the page the service returned, newest Created first; it does
            // not reorder records across pages.
            ViewBag.QuickFreezeList = quickFreezeInfoModels.OrderByDescending(d => d.Created).ToList();

            // 记录用户查询条件
            ViewBag.QueryModel = query;
            
            return View("index");
        }

        // 速冻详细
        public ActionResult Info(Guid id)
        {
            var quickFreezeDTO = ServiceManagerFactory.CreateQuickFreezeService(UserGuid)
                .GetQuickFreezeEntityById(id);

            // A missing record becomes an empty DTO, so the view renders blank fields instead of
            // failing.
            if (quickFreezeDTO == null)
            {
                quickFreezeDTO = new QuickFreezeDTO();
            }

            return View(ModelTransfer.QuickFreezeInfoTransfer(quickFreezeDTO));
        }

        // 速冻出库
        public ActionResult Edit(Guid id)
        {
            var quickFreezeDTO = ServiceManagerFactory.CreateQuickFreezeService(UserGuid)
                                     .GetQuickFreezeEntityById(id) ?? new QuickFreezeDTO();            
            
            return View(ModelTransfer.QuickFreezeInfoTransfer(quickFreezeDTO));
        }
        
        [HttpPost]
        public ActionResult Edit(QuickFreezeInfoModel quickFreezeModel)
        {
            // Both times become TimeSpans from their ticks so TimeSpan.Compare can order them.
            // Convert.ToDateTime turns a null out time into DateTime.MinValue, which is then
            // rejected below. For example, out 10:00 and in 12:00 compare as -1 and fail, while
            // equal times give 0 and pass.
            var quickOutTmp = new TimeSpan(Convert.ToDateTime(quickFreezeModel.QuickFreezeOut).Ticks );
            var quickInTmp = new TimeSpan(quickFreezeModel.QuickFreezeIn.Ticks );
            // 判断速冻出库时间是否大于入库时间
            if (TimeSpan.Compare(quickOutTmp, quickInTmp) < 0)
            {
                // Registration is reloaded from the registration service so the redisplayed form
                // shows it alongside the error.
                quickFreezeModel.Registration =
                    ModelTransfer.RegistrationTransfer(
                        ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(
                            quickFreezeModel.RegistationId,false));
                ViewBag.IsValidated = false;
                ViewBag.ErrorMsg = "保存失败！速冻出库时间必须大于速冻入库时间";
                return View(quickFreezeModel);
            }
            
            // Only these fields are sent to the update. QuickFreezeOutId falls back to the current
            // user when the form carried none, and UpdaterId and Updated always take the current
            // user and time.
            var quickFreezeDTO = new QuickFreezeDTO
                                     {
                                         Id = quickFreezeModel.Id,
                                         QuickFreezeIn = quickFreezeModel.QuickFreezeIn,
                                         CreatorId = quickFreezeModel.CreatorId,
                                         QuickFreezeOut = quickFreezeModel.QuickFreezeOut,
                                         QuickFreezeOutId = quickFreezeModel.QuickFreezeOutId != null ? quickFreezeModel.QuickFreezeOutId : UserGuid,
                                         RegistationId = quickFreezeModel.RegistationId,
                                         UpdaterId = UserGuid,
                                         Updated = DateTime.Now,
                                         Created = quickFreezeModel.Created
                                     };

            var result = ServiceManagerFactory.CreateQuickFreezeService(UserGuid).UpdateQuickFreeze(quickFreezeDTO);

            return RedirectToAction("index");
        }

        
        [HttpGet]
        public ActionResult Create(QuickFreezeInfoModel model)
        {
            // ErrorMsg is read from TempData set by an earlier request, such as the result message
            // from Save.
            ViewBag.IsValidated = false;
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            if (model.Registration == null)
            {
                // Gives the view a Registration with an Archive to bind against, even before any
                // supply number is entered.
                model.Registration = new Areas.Regist.Models.RegistrationModel
                                         {
                                             Archive = new Areas.Regist.Models.ArchiveModel()
                                         };
            }
            
            // The lookup runs only when a supply number was given; each failed check throws so
            // that the catch blocks turn it into a message.
            if (model.SupplyNum != null)
            {
                try
                {
                    //验证输入的流水号是否有对应的数据
                    var plasmaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(model.SupplyNum);
                    if (plasmaDto == null)
                    {
                        throw new Exception("无当前流水号对应的血浆信息");
                    }

                    if (plasmaDto.ReweightVolume == 0)
                    {
                        throw new Exception("该血浆未复称不能速冻");
                    }
                    if (plasmaDto.BloodStatus == BloodStatusEnum.MKS_Input || plasmaDto.BloodStatus == BloodStatusEnum.Storaged
                        || plasmaDto.BloodStatus == BloodStatusEnum.QuickFreezed || plasmaDto.BloodStatus == BloodStatusEnum.Quarantined)
                    {
                        throw new Exception("当前血浆状态为报废，无法速冻");

                    }
                    //绑定显示与流水号相匹配的档案信息
                    var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(model.SupplyNum);                
                    model.Registration.Archive = ModelTransfer.ArchiveTransfer(archive);
                    ViewBag.IsValidated = true;
                    //存储登记Id 用在保存数据时判断数据是否已存在                    
                    model.RegistationId = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(model.SupplyNum).Id;
                }
                catch (ArchiveNotFoundException)
                {
                    TempData["ErrorMsg"] = "没有相关档案";
                }
               
                catch (NoRegistrationException)
                {
                    TempData["ErrorMsg"] = "没有相关登记信息";
                }
                catch (NotFoundException)
                {
                    TempData["ErrorMsg"] = "找不到当前流水号对应的血浆信息";
                }
                catch (Exception ex)
                {
                    // The catch comes after the specific exception types so they keep their own
                    // text; the messages thrown above, and any other service error, land here.
                    TempData["ErrorMsg"] = ex.Message;
                }
            }

            return View(model);
        }
        
        // 新增血浆速冻记录
        public ActionResult Save(QuickFreezeInfoModel model)
        {
            // 验证当前人员是否已存在
            var quickFreezeDTO = ServiceManagerFactory.CreateQuickFreezeService(UserGuid)
                .GetQuickFreezeEntityByRegistrationId(model.RegistationId); 
                
            // Only one record is allowed per registration; an existing one stops the insert and
            // only sets the message.
            if (quickFreezeDTO != null)
            {
                TempData["ErrorMsg"] = "已存在当前人员的血浆速冻信息";
            }
            else
            {
                var quickFreeze = new QuickFreezeDTO
                                      {
                                          CreatorId = UserGuid,
                                          Created = DateTime.Now,
                                          QuickFreezeIn = model.QuickFreezeIn,
                                          RegistationId = model.RegistationId
                                      };

                var result = ServiceManagerFactory.CreateQuickFreezeService(UserGuid).CreateQuickFreeze(quickFreeze);
                TempData["ErrorMsg"] = "新增速冻记录成功";
            }
            // The message goes through TempData so the page shown after the redirect can display
            // it.
            return SaveAutoRedirect("Create");
        }
        
        /// <summary>
        /// Reads the Plasma_QuickFreeze_Continuous setting: true redirects to actionName for
        /// another entry, and false goes to the list.
        /// </summary>
        protected ActionResult SaveAutoRedirect(string actionName = "Create")
        {
            var isContinuous = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.Plasma_QuickFreeze_Continuous, null);

            return isContinuous ? RedirectToAction(actionName) : RedirectToAction("index");
        }
    }
}
