/*
 * Runs the archive service's regular-mark sync for all archives and builds one text report of the
 * run, which it logs and, if enabled in config, emails. The report starts with a timestamped
 * header and gathers text the service appends. It then ends with either the exception details or a
 * completion line naming the station.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Queue;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using CALNELIA.Service;
using CALNELIA.DTO.Plasma.PersonalInfo;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace CALNELIA.Web.Infrastructure.Jobs
{
    public class UpdateRegularArchiveJob : LogBase, IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            var logBatch = new LogByGroup(Log, Guid.NewGuid().ToString()).Start();
            bool isException = false;
            string body = $"当前时间{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff")}," +
                $"准备开始执行固定于非固定浆员之间转换的Job=>{nameof(UpdateRegularArchiveJob)}\r\n";
            try
            {
                // 执行任务
                var iArchiveService = ServiceManagerFactory.CreateArchiveService(Guid.NewGuid());
                // Passed by ref so the service can append its own progress text to the report.
                iArchiveService.SyncAllArchivesRegularMark(ref body);
            }
            catch(Exception ex)
            {
                isException = true;
                body += $"任务执行过程出现异常！异常信息：{ex.Message},堆栈信息：{ex.StackTrace}";
            }
            finally
            {
                // The completion line is added only when no exception was caught, so a failed
                // run's report ends with the error.
                if (!isException)
                {
                    body += $"{ConfigHelper.StationCode}" + $"的定时任务{nameof(UpdateRegularArchiveJob)}" +
                    $"于{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}完成运行!";
                }
                logBatch.Log(body);
                // 邮件发送
                if (ConfigHelper.JobEmailEnable)
                {
                    // Recipient lists are comma-separated config values; RemoveEmptyEntries drops
                    // blanks, so "a,,b," yields two addresses.
                    List<string> toList = ConfigHelper.JobEmailToList.Split(new char[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries).ToList();
                    List<string> ccList = ConfigHelper.JobEmailCCList.Split(new char[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries).ToList();
                    EmailHelper.SendMail(toList, ccList, body,
                        $"{DateTime.Now.ToString("yyyy-MM-dd")}-{ConfigHelper.StationCode}" +
                        $"-浆员固定与非固定浆之间转换定时任务{nameof(UpdateRegularArchiveJob)}运行提醒", "service@mail.example");
                }
                logBatch.End();
            }
        }
    }
}
