/*
 * Serves the POST endpoints of the Android self-service kiosk, which walks a donor through
 * registration, physical exam, medical history questions and the pre-collection consult. Each
 * Allow action looks up the archive by ID number, and usually today's registration, to decide
 * whether the next step may start. Each Submit action writes that step's record, stores a face
 * picture through FaceService and then adds a face record linked to the new event's Id. The
 * required order is registration, then exam, then medical history, then consult, enforced by
 * checking ExamResultId, MedicalHistoryResultId and ValidationResult on today's registration.
 * Expected refusals come back through SuccessResponse with Success set to false and a reason in
 * Msg.
 */
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Controllers.API;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models.SelfServerConsult;
using CALNELIA.Utility;
using CALNELIA.Web.Models.AndroidSelfServer;
using System.Net.Http;
using Microsoft.Ajax.Utilities;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.Redis;
using CALNELIA.Utility.Helper;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using Newtonsoft.Json;
using CALNELIA.Utility.Face;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Database;

namespace CALNELIA.Web.Controllers.API
{
    /// <summary>
    /// Holds no fields, so no state is shared between requests. Every action builds its own service
    /// objects from ServiceManagerFactory, mostly passing Guid.Empty.
    /// </summary>
    public class AndroidSelfServerController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage AllowRegister(AndroidSSCheckArchiveAllowRegisterRequest req)
        {
            // The response starts as a success with an empty Msg. This lets the x-ray and ECG
            // checks below attach warnings while still allowing registration.
            ApiReponseBase res = new ApiReponseBase()
            {
                Success=true,
                Msg=""
            };
            try
            {
                #region 数据校验
                // Null or blank input stops at the first test, so Length is never read on null.
                // Anything other than exactly 18 characters is refused, so a 15-character number
                // fails here.
                if ((String.IsNullOrWhiteSpace(req.IdNum)) || (req.IdNum.Length != 18))
                {
                    throw new Exception("身份证位数不是18位或者身份证为空");
                }
                var svrRegist = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);
                var svrPhyExam = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty);
                var svrECG = ServiceManagerFactory.CreateIElectrocardiogramService(Guid.Empty);
                var svrArchive = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                var svrPlasma = ServiceManagerFactory.CreatePlasmaService(Guid.Empty);

                // An exception from the archive lookup falls to the outer catch and becomes a
                // refusal reason like any other check.
                var archive = svrArchive.GetArchiveByIdNum(req.IdNum);

                #region 档案状态
                // The archive checks run in a fixed order, and the first one that throws decides
                // the reason shown to the donor.
                if (archive.ArchiveStatus != ArchiveStatusEnum.Effective)
                {
                    throw new Exception("档案状态为无效");
                }
                if (archive.PlasmaStatus == PlasmaStatusEnum.TempRefuse || archive.PlasmaStatus == PlasmaStatusEnum.PermanentRefuse)
                {
                    throw new Exception("献浆状态为暂拒献浆或着永拒献浆");
                }
                if (!archive.IsRegular)
                {
                    throw new Exception("当前类型属于非固定浆员");
                }
                // The test is skipped when PersonalInfo is null. Only dates are compared, so an ID
                // expiring today still passes and one that expired yesterday is refused.
                if ((archive.PersonalInfo != null) && (archive.PersonalInfo.IDExpireDate.Date < DateTime.Now.Date))
                {
                    throw new Exception("身份证已过期");
                }

                #endregion

                #region 当天是否有过登记
                // Only the calendar date of the last registration is compared. A registration from
                // late yesterday does not block, and any registration from today does.
                var todayRegist = svrRegist.GetLastRegistration(archive.Id, false);
                if ((todayRegist != null) && (todayRegist.DateCollected.Date == DateTime.Now.Date))
                {
                    throw new Exception("当天已经存在登记记录");
                }
                #endregion

                #region 献浆限制时间
                int daysRemain = 0;
                // The service returns true while the waiting period is still running and fills
                // daysRemain. A value of 3 yields a message saying three more days remain.
                if (svrPlasma.HasPlasmaRecordInDays(archive.Id, out daysRemain))
                {
                    throw new Exception($"距上一次献浆的限制时间还有{daysRemain}天才能登记");
                }
                
                #endregion

                #region 胸片
                // A record that is close to expiry only sets a warning and keeps Success true. An
                // already expired record raises XrayRecordExpiredException, which is rethrown here
                // as a refusal.
                try
                {
                    if (svrPhyExam.HasXrayRecordWillExpired(archive.Id))
                    {
                        res.Msg ="您的胸片检查记录已接近有效期，请尽快提交最新胸片检查记录";
                    }
                }
                catch (XrayRecordExpiredException)
                {
                    throw new Exception("胸片检查记录已过期");
                }
                #endregion

                #region 心电
                try
                {
                    if (svrECG.HasElectrocardiogramWillExpired(archive.Id))
                    {
                        // The ECG warning is appended after a CRLF. If only the ECG warns, Msg
                        // therefore begins with that line break.
                        res.Msg = res.Msg +"\r\n您的心电检查记录已接近有效期，请尽快提交最新心电检查记录";
                    }
                }
                catch (ElectrocardiogramExpiredException)
                {
                    throw new Exception("心电检查记录已过期");
                }

                #endregion

                #region 献浆间隔
                var lastPlasma = svrPlasma.GetLastPlasmasByArchiveId(archive.Id);
                // Skipped when there is no earlier collection. The comparison is strict, so a last
                // collection exactly 180 days ago is allowed and one 181 days ago is refused.
                if ((lastPlasma != null) && (DateTime.Now.Date.AddDays(-180) > lastPlasma.DateCollected.Date))
                {
                    throw new Exception("距离您上次采浆已经超过180天");
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Every caught message, including ones thrown by the services, is shown after a
                // fixed refusal prefix.
                res.Success=false;
                res.Msg = "您当前不允许登记！原因：" + ex.Message;
            }
            // The HTTP response is the same for allowed and refused, so the client must read
            // Success to tell them apart.
            return SuccessResponse(res);
        }
        [HttpPost]
        public HttpResponseMessage SubmitRegister(AndroidSSSubmitRegisterRequest req)
        {
            // Only the ID format is checked here. The eligibility rules are the ones in
            // AllowRegister.
            ApiReponseBase res = new ApiReponseBase()
            {
                Success = true,
                Msg="登记提交成功"
            };
            try
            {
                #region 数据校验
                if ((String.IsNullOrWhiteSpace(req.IdNum)) || (req.IdNum.Length != 18))
                {
                    throw new Exception("身份证位数不是18位或者身份证为空");
                }
                var svrRegist = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);
                var svrArchive = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                var svrSetting = ServiceManagerFactory.CreateSettingService(Guid.Empty);

                var archive = svrArchive.GetArchiveByIdNum(req.IdNum);
                // ExpiredDate holds today's date as yyMMdd text. SupplyNum is the archive's
                // PlasmaCard followed by the same six digits. DailyOrder is the next value of the
                // CacheHelper counter stored under the key "SupplyNum" on the master database,
                // cast to int. Status is the description text of the archive's status enum.
                // Branch, creator, register type and transport fee are copied from the archive.
                var regist = new RegistrationDTO()
                {
                    Archive = new ArchiveDTO() { Id = archive.Id },
                    DateCollected = DateTime.Now,
                    Created = DateTime.Now,
                    Creator = archive.Creator,
                    ExpiredDate = DateTime.Now.ToString("yyMMdd"),
                    RegisterBranchCode = archive.BranchCode,
                    RegisterBranch = archive.Branch,
                    RegisterType = archive.TemplatePlasmaType,
                    SourceType = SourceTypeEnum.Ordinary,
                    Status = ((ArchiveStatusEnum)archive.ArchiveStatus).ToDescription(),
                    SupplyNum = archive.PlasmaCard + DateTime.Now.ToString("yyMMdd"),
                    DailyOrder = (int)CacheHelper.GetInstance().GetAutoDailyIncrease("SupplyNum", DatabaseIndexEnum.master),
                    Updated = DateTime.Now,
                    FingerIgnore = true,
                    FingerIgnoreRemark = "指纹不启用，忽略",
                    AddressFrom = null ,
                    Chartered = false,
                    TransportFee=archive.TransportFee
                };
                var svrRegis = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);
                // The registration is written here, before any face or queue step. Later failures
                // in those steps cannot undo it.
                svrRegis.CreateRegistration(regist, null);

                // Any gender other than Male is reported as female. Data is filled before the
                // optional steps below, so the donor still gets the supply number and daily order
                // if those steps fail.
                var result = new AndroidSSSubmitRegisterResponse()
                {
                    Name = archive.PersonalInfo.Name,
                    Sex = archive.PersonalInfo.Gender == GenderEnum.Male ? "男" : "女",
                    SupplyNum = regist.SupplyNum,
                    DailyOrder = regist.DailyOrder
                };
                res.Data = result;

                //保存人脸记录
                try
                {
                    string url = "";
                    FaceService f = new FaceService();
                    bool faceSuess = false;
                    faceSuess = f.InsertPic(req.IdNum, FacePictureTypeEnum.Ordinary, req.ScenePhoto, out url);
                    var todayRegist = svrRegist.GetLastRegistration(archive.Id, false);
                    bool result1 = ServiceManagerFactory.CreateFaceDiscernRecordService(Guid.Empty).CreateFaceDiscernRecord(new FaceDiscernRecordDto()
                    {
                        EventId = todayRegist.Id,
                        Score = Convert.ToDouble(req.FaceGrade),
                        FaceType = FacePictureTypeEnum.Ordinary,
                        Created = DateTime.Now,
                        CreatorId = Guid.Empty,
                        ImgUrl = url
                    });
                }
                catch (Exception)
                {

                }

                #region 推队列

                try
                {
                    // Pushing the donor into the calling queue happens only when the
                    // hz0013_sendQueuingNo setting is true.
                    var sendQuequingSetting = svrSetting.GetBoolValue(SettingKeyEnum.hz0013_sendQueuingNo, null);
                    if (sendQuequingSetting)
                    {
                        // The queue prefix is the station code followed by "_Exam". The donor's ID
                        // number is sent as uid.
                        var prefix = ConfigHelper.StationCode + "_Exam";
                        var reqParams = new
                        {
                            prefix,
                            name = archive.PersonalInfo.Name,
                            token = ConfigHelper.CallingToken,
                            uid = req.IdNum
                        };
                        string url = ConfigHelper.CallingBaseUrl + "queue/Add";
                        var rely = HttpRequestHelper.PostRequest(url, reqParams);
                        // The reply is deserialized twice. The first pass turns it into JSON text
                        // whether the body is a JSON object or a JSON string that wraps the
                        // object. The second pass reads that text into CallResultModel.
                        var temp2 = JsonConvert.DeserializeObject(rely).ToString();
                        CallResultModel dl = JsonConvert.DeserializeObject<CallResultModel>(temp2);
                        // Any code other than "1" throws. The empty catch around this block
                        // absorbs it, as it does network errors, so the response stays a success.
                        if (dl.code != "1")
                        {
                            throw new Exception("数据推送叫号系统失败");
                        }
                    }
                }
                catch (Exception)
                {
                }
                
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Reached for failures before or during CreateRegistration, such as a bad ID
                // format or a failed archive lookup.
                res.Success = false;
                res.Msg = "登记提交失败！原因：" + ex.Message + "。";
            }
            return SuccessResponse(res);
        }
        [HttpPost]
        public HttpResponseMessage AllowHealth(AndroidSSCheckArchiveAllowRegisterRequest req)
        {
            // Only null and the empty string are rejected here. A whitespace-only ID goes on to
            // the archive lookup.
            try
            {
                #region 数据校验
                if (req.IdNum==null||req.IdNum=="")
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg ="身份证号不能为空！"
                    });
                var svrArchive = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                var svrRegist = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);

                var archive = svrArchive.GetArchiveByIdNum(req.IdNum);
                // A NoRegistrationException from the lookups is answered by sending the donor to
                // registration. Other exceptions are not caught in this method.
                var regist = svrRegist.GetTodayRegistration(archive.Id,true);

                // A non-null ExamResultId means today's exam has already been recorded, so a
                // second exam is refused.
                if (regist.ExamResultId != null)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "该浆员今日已通过了体检，请勿重复操作！"
                    });
                }
                #endregion
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = true,
                    Msg="允许体检！"
                });
            }
            catch (NoRegistrationException ex)
            {
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "请先前往登记！"
                });
            }
        }
        [HttpPost]
        public HttpResponseMessage SubmitHealth(PhysicalExamRecordModel exam)
        {
            // The face image is required before any lookup is made.
            if (exam.ImageBase64==null||exam.ImageBase64=="")
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "人脸识别图片不能为空！",
                });
            #region 数据校验
            try
            {
                var svrExam = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty);

                PhysicalExamInfoDTO temp = svrExam.GetPhysicalExamInfoByIDNum(exam.IDNum);

                // The current registration from the exam info is attached to the incoming record.
                // This links the record built later by PhysicalExamRecordTransfer to today's
                // registration.
                PhysicalExamInfoModel m = Models.ModelTransfer.PhysicalExamInfoTransfer(temp);

                exam.Registration = m.CurrentRegistration;
                string url = "";
                // Only a registration whose ExamResult is still NotChecked may receive an exam
                // record.
                if (exam.Registration.ExamResult != TestValidationResultEnum.NotChecked)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "该浆员今日已经体检，请勿重复体检。",
                    });
                }

                PowerContext db = new PowerContext();
                FaceService f = new FaceService();
                bool faceSuess = false;
                // The face picture is stored before the exam record. If storing fails, the method
                // returns and no exam record is created.
                faceSuess = f.InsertPic(exam.Registration.Archive.PersonalInfo.IDNum, FacePictureTypeEnum.PhysicalExam, exam.ImageBase64, out url);
                if (!faceSuess)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "体格检查创建失败，人脸图片保存错误",
                    });
                }
                // Unlike the other service calls, this service is built with a fixed Guid instead
                // of Guid.Empty. The record is created with false as the second argument.
                ServiceManagerFactory.CreatePhysicalExaminationService(new Guid("522b1260-7005-e711-80be-000c2984b29d")).CreatePhysicalExamRecord(Models.ModelTransfer.PhysicalExamRecordTransfer(exam), false);

                #region 保存人脸记录
                try
                {
                    // The exam info is read back by registration Id to get the Id the face record
                    // points to. A failure here is only logged and does not change the success
                    // reply.
                    var examRecord = svrExam.GetPhysicalExamInfoByRegistrationId(m.CurrentRegistration.Id);
                    bool result = ServiceManagerFactory.CreateFaceDiscernRecordService(Guid.Empty).CreateFaceDiscernRecord(new FaceDiscernRecordDto()
                    {
                        EventId = examRecord.Id,
                        Score = exam.Score,
                        FaceType = FacePictureTypeEnum.PhysicalExam,
                        Created = DateTime.Now,
                        CreatorId = Guid.Empty,
                        ImgUrl = url
                    });
                }
                catch (Exception e1)
                {
                    Log.Error(e1.Message);
                }
                
                #endregion
            }
            catch(Exception e)
            {
                // Any other failure is logged in full, and the client gets a generic message
                // asking it to retry.
                Log.Error(e);
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "新建失败，请重新尝试提交，如果多次失败，请联系管理员。",
                });
            }
                
            #endregion
            return SuccessResponse(new ApiReponseBase()
            {
                Success = true,
                Msg="新建成功"
            });
        }
        [HttpPost]
        public HttpResponseMessage AllowConsult(AndroidSSCheckArchiveAllowRegisterRequest req)
        {
            try
            {
                #region 数据校验
                if (req.IdNum == null || req.IdNum == "")
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "身份证号不能为空！"
                    });

                var svrArchive = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                var svrRegist = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);

                var archive = svrArchive.GetArchiveByIdNum(req.IdNum);
                var regist = svrRegist.GetTodayRegistration(archive.Id, true);
                // The order of checks sets the message. An already passed consult is reported
                // first, then a missing exam, then missing medical history.
                if (regist.ValidationResult == ValidationStatusEnum.Succeeded)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "该浆员今日已通过了采前核查，请勿重复操作！"

                    });
                }
                if (regist.ExamResultId == null)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "请先前往体检！"
                    });
                }
                if (regist.MedicalHistoryResultId == null)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "请先前往病史询问！"
                    });
                }

                #endregion
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = true,
                    Msg="允许体检！"
                });
            }
            catch (NoRegistrationException ex)
            {
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "请先前往登记！"
                });
            }
        }
        [HttpPost]
        public HttpResponseMessage SubmitConsult(ArchiveModel input)
        {
            // A blank ID is rejected before any lookup.
            if (input.IDNum.IsNullOrWhiteSpace())
            {
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "身份证号不能为空！" ,
                });
            }
            // These are declared outside the try so the face and validation steps after the catch
            // blocks can use the archive and today's registration.
            RegistrationDTO regist = null;
            ArchiveDTO archive = null;
            try
            {
                #region 未通过采前核查

                var svrArc = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                var svrReg = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);
                archive = svrArc.GetArchiveByIdNum(input.IDNum);
                regist = svrReg.GetTodayRegistration(archive.Id, true);

                if (regist.ValidationResult == ValidationStatusEnum.Succeeded)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "该浆员今日已通过了采前核查，请勿重复操作！",
                    });
                }
                // Only the exam step is required before the consult is submitted here.
                if (regist.ExamResultId == null)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "请先去体检！"
                    });
                }
                #endregion
            }
            catch (ArchiveNotFoundException)
            {
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg ="没有查询到该档案！" 
                });
            }
            catch (NoRegistrationException)
            {
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "请先前往登记！"
                });
            }

            FaceService f = new FaceService();
            bool faceSuess = false;
            string url = "";
            // The picture is saved under the Question type. A failed save ends the request before
            // the consult is recorded.
            faceSuess = f.InsertPic(input.IDNum, FacePictureTypeEnum.Question, input.ImageBase64, out url);
            if (!faceSuess)
            {
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "验证失败，人脸图片保存错误！"
                });
            }
            // This validation call marks the archive as available for collection. The face record
            // afterwards links to today's registration Id, not to a separate consult record.
            bool result = ServiceManagerFactory.CreateValidationService(Guid.Empty).SetCollectingAvailable(archive.Id);

            #region 保存人脸记录
            try
            {
                bool result1 = ServiceManagerFactory.CreateFaceDiscernRecordService(Guid.Empty).CreateFaceDiscernRecord(new FaceDiscernRecordDto()
                {
                    EventId = regist.Id,
                    Score = input.Score,
                    FaceType = FacePictureTypeEnum.Question,
                    Created = DateTime.Now,
                    CreatorId = Guid.Empty,
                    ImgUrl = url
                });
            }
            catch (Exception e1)
            {
                Log.Error(e1.Message);
            }
            #endregion

            return SuccessResponse(new ApiReponseBase()
            {
                Success = true,
                Msg="采前核查成功！"
            });
        }
        [HttpPost]
        public HttpResponseMessage AllowAsk(AndroidSSCheckArchiveAllowRegisterRequest req)
        {
            try
            {
                #region 数据校验
                if (req.IdNum == null || req.IdNum == "")
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "身份证号不能为空！"
                    });

                var svrArchive = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                var svrRegist = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);

                var archive = svrArchive.GetArchiveByIdNum(req.IdNum);
                var regist = svrRegist.GetTodayRegistration(archive.Id, true);
                // The medical history test comes before the exam test. A donor who has a history
                // result but no exam therefore gets the "already done" message.
                if (regist.MedicalHistoryResultId != null)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg ="该浆员今日已通过了病史询问，请勿重复操作！" 

                    });
                }

                if (regist.ExamResultId == null)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "请先前往体检！"
                    });
                }

                #endregion
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = true,
                    Msg = "允许病史询问！"
                });
            }
            catch (NoRegistrationException ex)
            {
                return SuccessResponse(new ApiReponseBase()
                {
                    Success = false,
                    Msg = "请先前往登记！"
                });
            }
        }
        [HttpPost]
        public HttpResponseMessage GetMedicalRecordQuestionList()
        {
            ApiReponseBase res = new ApiReponseBase()
            {
                Success=true,
                Msg = "病史询问清单获取成功"
            };
            try
            {
                var messageList =new  List<M_MedicalRecord_Get>();
                // The questions are the configuration entries in the "MedicalRecordQuestion"
                // group. Each entry's Value is its number and its Text is the question.
                var temp = ServiceManagerFactory.CreateConfigurationService(Guid.Empty).GetConfiguratuinByGroup("MedicalRecordQuestion");
                foreach (var item in temp)
                {
                    // An entry whose Value is not an integer is dropped silently. The other
                    // entries are still returned.
                    try
                    {
                        messageList.Add(new M_MedicalRecord_Get()
                        {
                            No = Convert.ToInt32(item.Value),
                            Question = item.Text
                        });
                    }
                    catch
                    {

                    }
                }
                // The list is sorted by number, ascending. For values "2", "1" and "x", the result
                // is question 1, then question 2, and "x" is left out.
                res.Data = messageList.OrderBy(t => t.No).ToList();
                return SuccessResponse(res);
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.Msg = "病史询问清单获取失败！原因：" + ex.Message + "。";
            }
            return SuccessResponse(res);
        }
        [HttpPost]
        public HttpResponseMessage SubmitMedicalRecordAnswerList(MedicalRecordModel req)
        {
            ApiReponseBase res = new ApiReponseBase()
            {
                Success = true,
                Msg = "提交病史询问结果清单成功"
            };
            try
            {
                #region 档案id
                var svrArc = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                // The archive Id is written into the request so that Model2DTO copies it into the
                // new record.
                var archive = svrArc.GetArchiveByIdNum(req.IDNum);
                req.ArchiveId = archive.Id;
                #endregion
                var svrSetting = ServiceManagerFactory.CreateSettingService(Guid.Empty);
                var defaultPermitDay = svrSetting.GetIntValue(SettingKeyEnum.AmendMedicalRecordDefaultDays.ToString(),null);

                MedicalRecordDTO latestRecord = null;

                var svrPhyE = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty);
                // This setting gives how many days a medical history record stays valid. It is
                // used for ExpireDate below.
                var expireDays = ServiceManagerFactory.CreateSettingService(Guid.Empty).GetIntValue(SettingKeyEnum.MedicalRecordValidDays.ToString(), null);
                try
                {
                    // A latest record created today blocks a second entry.
                    // NoMedicalRecordException means the donor has no record yet, so it is ignored
                    // and the flow continues.
                    latestRecord = svrPhyE.GetLastMedicalRecord(archive.Id);
                    if (latestRecord.Created.Date == DateTime.Now.Date)
                    {
                        return SuccessResponse((new ApiReponseBase()
                        {
                            Success = false,
                            Msg ="该浆员今天已录入了病史询问结果，请勿重复录入" 
                            
                        }));
                    }
                }
                catch (NoMedicalRecordException)
                {
                }

                #region 人脸记录

                FaceService f = new FaceService();
                bool faceSuess = false;
                string url = "";
                // The picture is stored under the MedicalRecord type before the record is built. A
                // failed save returns without creating the record.
                faceSuess = f.InsertPic(req.IDNum, FacePictureTypeEnum.MedicalRecord, req.ImageBase64, out url);
                if (!faceSuess)
                {
                    return SuccessResponse(new ApiReponseBase()
                    {
                        Success = false,
                        Msg = "病史询问创建失败，人脸图片保存错误"
                    });
                }
                #endregion

                MedicalRecordDTO medicalRecordDTO = Model2DTO(req);
                // These assignments override the values copied from the request. With a valid-days
                // setting of 30, ExpireDate is midnight 30 days after today. Status is always
                // Available, and BranchCode is always the fixed code.
                medicalRecordDTO.DateCollected = DateTime.Now;
                medicalRecordDTO.Updated = DateTime.Now;
                medicalRecordDTO.ExpireDate = DateTime.Now.Date.AddDays(expireDays);
                medicalRecordDTO.Status = AvailableOrNotEnum.Available;
                medicalRecordDTO.BranchCode = "44001";
                // Each answer gets the same current timestamp as the record.
                foreach (var item in medicalRecordDTO.SubMedicalRecords)
                {
                    item.Updated = DateTime.Now;
                }
                var medicalRecord = svrPhyE.CreateMedicalRecord(medicalRecordDTO);

                var archiveDTO = medicalRecord.Archive;
                ArchiveModel archiveModel = Models.ModelTransfer.ArchiveTransfer(archiveDTO);
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.Msg = "提交病史询问结果清单失败！原因：" + ex.Message + "。";
            }
            return SuccessResponse(res);
        }

        /// <summary>
        /// Copies a medical history model into a DTO field by field, with CreatedOrgName going into
        /// CreatedOrgid and each answer's Update going into Updated. Created is always the current
        /// time. A fresh SubMedicalRecords list is filled from the model's answers in their
        /// original order. The model's SubMedicalRecords must not be null, because enumerating a
        /// null list throws.
        /// </summary>
        MedicalRecordDTO Model2DTO(Areas.PhysicalExamination.Models.MedicalRecordModel model)
        {
            var dto = new MedicalRecordDTO()
            {
                ArchiveId = model.ArchiveId,
                DateCollected = model.DateCollected,
                Created = DateTime.Now,
                CreatedOrgid = model.CreatedOrgName,
                Doctor = model.Doctor,
                PermittedDoctor = model.PermittedDoctor,
                ExpireDate = model.ExpireDate,
                Remark = model.Remark,
                Result = model.Result,
                ImageUrl = model.ImageUrl,
                Status = model.StatusEnum,
                Updated = model.Updated,
                SubMedicalRecords = new List<SubMedicalRecordDTO>(),
                PrintDate = model.PrintDate,
                PrintOperator = model.PrintOperator,
                Id = model.Id,
                BranchCode = model.BranchCode,
                Accendant=model.Accendant
            };
            foreach (var item in model.SubMedicalRecords)
            {
                var subDTO = new SubMedicalRecordDTO()
                {
                    Question = item.Question,
                    Result = item.Result,
                    Updated = item.Update,
                    MedicalRecorId = item.MedicalRecorId,
                    Id = item.Id

                };
                dto.SubMedicalRecords.Add(subDTO);
            }
            return dto;
        }
    }
}
