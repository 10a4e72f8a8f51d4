/*
 * Quartz job that checks the AutoRejectAge setting and, when it is on, fetches a list of archives
 * from the archive service. It converts each archive to a model to read its age and marks it
 * over-age when that age reaches the limit for its donor type, regular or not. Progress is built
 * up as one text, content, which the finally block writes to a grouped log and mails to the
 * configured recipients if job email is enabled. Exceptions are caught and added to that text, so
 * they do not escape Execute.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using Quartz;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace CALNELIA.Web.Infrastructure.Jobs
{
    public class RejectOverAgePersonsJob : LogBase, IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            // A fresh GUID keys this run's log group, so the entries of one run stay together
            // until End closes the group.
            LogByGroup lbg = new LogByGroup(Log, Guid.NewGuid().ToString()).Start();
            // This flag tells the finally block whether the try block failed, so the completion
            // line is only added after a clean run.
            bool e = false;
            string content = $"当前时间{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff")}," + "准备开始执行浆员超龄永拒的Job=>RejectOverAgePersonsJob\r\n";
            try
            {
                // Every service this job creates receives Guid.Empty as its user id.
                Guid userId = Guid.Empty;
                bool isAutoReject = ServiceManagerFactory.CreateSettingService(userId).GetBoolValue(CALNELIA.Utility.Enum.SettingKeyEnum.AutoRejectAge);
                content = content + $"配置项：RejectOverAgePersons,配置值：{isAutoReject}\r\n";
                if (!isAutoReject)
                {
                    // Returning here still runs the finally block, so a run with the setting off
                    // is still logged and, if enabled, emailed.
                    return;
                }
                userId = Guid.Empty;
                IList<ArchiveDTO> archives = ServiceManagerFactory.CreateArchiveService(userId).RejectOverAgePersons();
                // This count is taken before the age check below, so it can be larger than the
                // number of archives actually updated.
                content = content + $"超龄浆员人数：{archives.Count}人\r\n";
                userId = Guid.Empty;
                int maxAgeLimit = ServiceManagerFactory.CreateSettingService(userId).GetIntValue(SettingKeyEnum.MaxAgeLimit.ToString());
                userId = Guid.Empty;
                int regularMaxAgeLimit = ServiceManagerFactory.CreateSettingService(userId).GetIntValue(SettingKeyEnum.RegularMaxAgeLimit.ToString());
                content = content + $"配置项：MaxAgeLimit,配置值：{maxAgeLimit}\r\n";
                content = content + $"配置项：RegularMaxAgeLimit,配置值：{regularMaxAgeLimit}\r\n";
                foreach (var item in archives)
                {
                    ArchiveModel archiveModel = ModelTransfer.ArchiveTransfer(item);
                    // Regular donors are checked against RegularMaxAgeLimit and all others against
                    // MaxAgeLimit. The check is inclusive: with a limit of 60, an age of 60 is
                    // updated and an age of 59 is not.
                    if (item.IsRegular)
                    {
                        if (archiveModel.PersonalInfo.Age>=regularMaxAgeLimit)
                        {
                            userId = Guid.Empty;
                            // The cast to DTOBase gives access to Id, and a new archive service is
                            // created for each update.
                            ServiceManagerFactory.CreateArchiveService(userId).UpdatePlasmaStatusForOverAgeArchive(((DTOBase)item).Id);   
                        }
                    }
                    else {
                        if (archiveModel.PersonalInfo.Age >= maxAgeLimit)
                        {
                            userId = Guid.Empty;
                            ServiceManagerFactory.CreateArchiveService(userId).UpdatePlasmaStatusForOverAgeArchive(((DTOBase)item).Id);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                e = true;
                // The message and stack trace are recorded instead of thrown, so the log and email
                // report the failure.
                content = content + $"任务执行过程出现异常！异常信息：{ex.Message},堆栈信息：{ex.StackTrace}";
            }
            finally
            {
                if (!e)
                {
                    content = content + $"{ConfigHelper.StationCode}" + $"的定时任务RejectOverAgePersonsJob于{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}完成运行!";
                }

                lbg.Log(content);

                if (ConfigHelper.JobEmailEnable)
                {
                    // RemoveEmptyEntries drops blanks, so "a@x,,b@x," gives two addresses.
                    List<string> toList = ConfigHelper.JobEmailToList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    List<string> ccList = ConfigHelper.JobEmailCCList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    EmailHelper.SendMail(toList, ccList, content, $"{DateTime.Now.ToString("yyyy-MM-dd")}-{ConfigHelper.StationCode}-浆员超龄永拒定时任务RejectOverAgePersonsJob运行提醒", "service@mail.example");                
                }


                // This closes the log group that was opened at the start of Execute.
                lbg.End();
            }

        }
    }
}
