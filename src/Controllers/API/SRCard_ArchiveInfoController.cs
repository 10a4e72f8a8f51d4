/*
 * Self-service registration endpoint that looks up an archive by ID number and runs a fixed
 * sequence of eligibility checks. If all checks pass, it creates today's registration and returns
 * the generated supply number, daily order, transport fee and expiry warnings. Any failing check
 * returns at once with Success false and a message. Every outcome, failures included, is sent with
 * status 200, so callers must read the Success flag. After the registration is saved, two settings
 * can optionally copy today's physical exam record to it and update the archive's regular flag.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Models.SelfServerConsult;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Redis;

namespace CALNELIA.Web.Controllers.API
{
    public class SRCard_ArchiveInfoController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage CreateRegistration(M_ArchiveInfo archive)
        {
            ApiReponseBase apiReponseBase = new ApiReponseBase()
            {
                Success = true,
                Msg = "登记新建成功"
            };

            // supply collects the response data as the checks run, and it is returned even from
            // the catch that matches IX_SupplyNum.
            var supply = new M_Archive_SupplyNum();
            try
            {
                IRegistrationService registrationService = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);
                IPhysicalExaminationService physicalExaminationService = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty);
                IElectrocardiogramService electrocardiogramService = ServiceManagerFactory.CreateIElectrocardiogramService(Guid.Empty);
                // An ArchiveNotFoundException from here or from any later call is answered by the
                // catch at the bottom with its own message.
                ArchiveDTO archiveDTO = ServiceManagerFactory.CreateArchiveService(Guid.Empty).GetArchiveByIdNum(archive.IdNum);
                IPlasmaService plasmaService = ServiceManagerFactory.CreatePlasmaService(Guid.Empty);

                // Checks run in this order, and the first one that fails decides the message:
                // archive status, ID card expiry, regular flag, rejected plasma status, today's
                // registration, the minimum interval, X-ray, electrocardiogram, then the 180
                // limit.
                if (archiveDTO.ArchiveStatus != ArchiveStatusEnum.Valid)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：只允许档案状态是有效的浆员进行自助登记";
                    return SuccessResponse(apiReponseBase);                   
                }

                // Only dates are compared, so a card whose expiry date is today still passes; an
                // archive without PersonalInfo skips this check.
                if (archiveDTO.PersonalInfo != null && archiveDTO.PersonalInfo.IDExpireDate.Date < DateTime.Now.Date)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：身份证已过期，请移步前台";
                    return SuccessResponse(apiReponseBase);
                }

                if (!archiveDTO.IsRegular)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：非固定浆员无法自助登记，请移步前台";
                    return SuccessResponse(apiReponseBase);
                }

                if (archiveDTO.PlasmaStatus == PlasmaStatusEnum.TemporarilyRejected ||
                archiveDTO.PlasmaStatus == PlasmaStatusEnum.PermanentlyRejected)
                {
                    apiReponseBase.Success = false;
                    // The message appends the enum member's name as produced by ToString, not a
                    // description.
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：" + archiveDTO.PlasmaStatus.ToString();
                    return SuccessResponse(apiReponseBase);                   
                }

                // A result of 1 or 0 each stops registration with its own message; any other value
                // lets registration continue.
                var verifyCanRegistration = registrationService.CheckTodayRegistrationForSelfServer(archiveDTO.Id);
                if (verifyCanRegistration == 1)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：该浆员今日已登记";
                    return SuccessResponse(apiReponseBase);                   
                }
                if (verifyCanRegistration == 0)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：该浆员没有供浆证号";
                    return SuccessResponse(apiReponseBase);                   
                }

                int number = 0;
                //同一个献浆大类中,根据大类表中的“ 自助献浆在多少天内禁止自我登记(天)”来控制。如果登记筛选页面中，
                //选中此人，计算此人上一次的献浆时间与当前登记的时间相隔是否在小于这个天数之内，是则进行弹窗警告
                bool isInDays = plasmaService.HasPlasmaRecordInDays(archiveDTO.Id, out number);
                // When registration is blocked, the out value number is shown in the message as
                // the days still to wait.
                if (isInDays)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：" + string.Format("距上一次献浆的限制时间还有{0}天才能登记，暂时无法献浆", number);
                    return SuccessResponse(apiReponseBase);                   
                }

                //检查浆员胸片是否有效,正常的,判断胸透结果的CheckDate属性过期情况来是否能进行登记
                try
                {
                    // A will-expire result only sets a warning flag. An XrayRecordExpiredException
                    // stops registration, while any other exception is swallowed, so the flag
                    // keeps its default and registration continues.
                    supply.ShowXrayAboutToExpired = physicalExaminationService.HasXrayRecordWillExpired(archiveDTO.Id);
                }
                catch (XrayRecordExpiredException)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：胸片信息已过期，请移步前台";
                    return SuccessResponse(apiReponseBase);
                }
                catch (Exception)
                {
                }

                //检查浆员心电图是否有效,根据被选择献浆人员的信息进行判断,如果判断结果是该人心电图失效了,且此时向浆站配置参数 如果该配置参数为true则弹出警告框，为false则不弹出警告框
                var isNeedElectrocardiogram = ConfigHelper.GetBool("IsNeedElectrocardiogram", false);
                // The electrocardiogram check runs only when the IsNeedElectrocardiogram config
                // value is true, with false passed as the default; its exceptions are handled the
                // same way as the X-ray check's.
                if (isNeedElectrocardiogram)
                {
                    try
                    {
                        supply.ShowElectrocardiogramAboutToExpired = electrocardiogramService.HasElectrocardiogramWillExpired(archiveDTO.Id);
                    }
                    catch (ElectrocardiogramExpiredException)
                    {
                        apiReponseBase.Success = false;
                        apiReponseBase.Msg = "登记创建失败\r\n错误信息：心电信息已过期，请移步前台";
                        return SuccessResponse(apiReponseBase);
                    }
                    catch (Exception)
                    {
                    }
                }

                // A PreTimes of 181 or more stops registration; exactly 180 passes.
                if (archiveDTO.PreTimes > 180)
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：您距上次献血浆已超过180天，请找工作人员登记";                   
                    return SuccessResponse(apiReponseBase);
                }

                supply.TransportFee = archiveDTO.TransportFee;
                // SupplyNum is the plasma card followed by today's date as six digits in yyMMdd
                // form, and ExpiredDate holds the same six digits. RegisterType falls back to
                // TemplatePlasmaType when PlasmaType equals None. DailyOrder is the cache helper's
                // counter under the key SupplyNum, cast to int.
                RegistrationDTO registration = new RegistrationDTO()
                {
                    Archive = new ArchiveDTO() { Id = archiveDTO.Id },
                    DateCollected = DateTime.Now,
                    Created = DateTime.Now,
                    Creator = archive.Creator,
                    ExpiredDate = DateTime.Now.ToString("yyMMdd"),
                    RegisterBranchCode = archiveDTO.BranchCode,
                    RegisterBranch = archiveDTO.Branch,
                    RegisterType = archiveDTO.PlasmaType == (int)PlasmaTypeEnum.None ? archiveDTO.TemplatePlasmaType : archiveDTO.PlasmaType,
                    SourceType = SourceTypeEnum.SelfService,//自助登记
                    Status = archiveDTO.ArchiveStatus.ToDescription(),
                    SupplyNum = archiveDTO.PlasmaCard + DateTime.Now.ToString("yyMMdd"),
                    DailyOrder = (int)CacheHelper.GetInstance().GetAutoDailyIncrease("SupplyNum", DatabaseIndexEnum.CacheIndex_Default),
                    Updated = DateTime.Now,
                    FingerIgnore = false,
                    FingerIgnoreRemark = "排卡忽略",
                    AddressFrom = null,
                    Chartered = false,
                    TransportFee=archiveDTO.TransportFee
                };

                // The registration is saved before supply is filled, so an exception here reaches
                // the catches below with SupplyNum and DailyOrder still unset on supply.
                ServiceManagerFactory.CreateRegistrationService(Guid.Empty).CreateRegistration(registration, null);


                supply.SupplyNum = registration.SupplyNum;
                supply.DailyOrder = registration.DailyOrder;

                // Runs only after the save. It copies the physical exam record of today's applied
                // registration into a new record tied to the latest registration, with fresh
                // timestamps. A NoRegistrationException is logged and skipped. Any other exception
                // goes to the outer catch, which reports failure even though the registration
                // already exists.
                if (ServiceManagerFactory.CreateSettingService(Guid.Empty).GetBoolValue(SettingKeyEnum.IsAutoGenerateElectronicSign))
                {
                    try
                    {
                        var lastIdTodayRR = registrationService.HasApplyRegistrationOnToday(registration.Archive.Id);
                        var lastregistration = registrationService.GetLastRegistration(registration.Archive.Id, true);
                        var lastIdPhysicalExamInfo = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty).GetPhysicalExamInfoByRegistrationId(lastIdTodayRR.Id);
                        lastIdPhysicalExamInfo.Created = DateTime.Now;
                        lastIdPhysicalExamInfo.Updated = DateTime.Now;
                        lastIdPhysicalExamInfo.Registration.Id = lastregistration.Id;
                        ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty).CreatePhysicalExamRecord(lastIdPhysicalExamInfo, false);
                    }
                    catch (NoRegistrationException)
                    {

                        Log.Info($"Registration {registration.Archive.Id} 当天没有申请登记的信息");
                    }
                }

                //是否设置为固定浆员
                switch ((SetRegluarPlanEnum)ServiceManagerFactory.CreateSettingService(Guid.Empty).GetIntValue(SettingKeyEnum.SetRegluarPlanEnum.ToString()))
                {
                    // The setting is read as an int and cast to SetRegluarPlanEnum. OnFly updates
                    // the regular flag only when the archive is not regular, UnTakeEffect always
                    // writes the current flag back, and any other value changes nothing.
                    case SetRegluarPlanEnum.OnFly://直接影响
                        {
                            if (!archiveDTO.IsRegular)
                            { 
                                ServiceManagerFactory.CreateArchiveService(Guid.Empty).UpdateIsRegular(archiveDTO.Id, archiveDTO.IsRegular); 
                            }
                        }
                        break;
                    case SetRegluarPlanEnum.UnTakeEffect:
                        ServiceManagerFactory.CreateArchiveService(Guid.Empty).UpdateIsRegular(archiveDTO.Id, archiveDTO.IsRegular);
                        break;
                    default:
                        break;
                }
                apiReponseBase.Data = supply;
                return SuccessResponse(apiReponseBase);

            }
            catch (ArchiveNotFoundException)
            {
                apiReponseBase.Success = false;
                apiReponseBase.Msg = "登记创建失败\r\n错误信息：该浆员没有档案";
                return SuccessResponse(apiReponseBase);
            }
            catch (Exception dde)
            {
                // A failure whose exception two levels down mentions IX_SupplyNum is still
                // answered with Success true and the supply data gathered so far. Any other
                // failure returns Success false with the exception's message.
                if (dde.InnerException?.InnerException != null && dde.InnerException.InnerException.Message.Contains("IX_SupplyNum"))
                { 
                    apiReponseBase.Data = supply;
                    return SuccessResponse(apiReponseBase);
                }
                else
                {
                    apiReponseBase.Success = false;
                    apiReponseBase.Msg = "登记创建失败\r\n错误信息：" + dde.Message;
                    return SuccessResponse(apiReponseBase);
                }
            }
        }
    }
}
