/*
 * Quartz job that reads the AutoQuarantineScrapPlasma setting and, when it is true, runs
 * AutoScrapPlasma on the scrap-plasma service. The run is logged and mailed the same way as in
 * RejectOverAgePersonsJob. Any exception is caught and added to the report text, and the finally
 * block always logs that text and emails it when job email is enabled.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALNELIA.Web.Infrastructure.Jobs
{
    public class ScrapPlasmaJob : LogBase, IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            LogByGroup lbg = new LogByGroup(Log, Guid.NewGuid().ToString()).Start();
            bool e = false;
            string content = $"当前时间{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff")}," + "准备开始执行自动报废超过检疫期的血浆的Job=>ScrapPlasmaJob\r\n";
            try
            {
                Guid userId = Guid.Empty;
                bool isAutoQuarantineScrapPlasma = ServiceManagerFactory.CreateSettingService(userId).GetBoolValue(CALNELIA.Utility.Enum.SettingKeyEnum.AutoQuarantineScrapPlasma);
                content = content + $"配置项：AutoQuarantineScrapPlasma,配置值：{isAutoQuarantineScrapPlasma}\r\n";
                // When the setting is false, no service is created, but the report is still logged
                // and mailed.
                if (isAutoQuarantineScrapPlasma)
                {
                    userId = Guid.Empty;
                    IScrapPlasmaService service = ServiceManagerFactory.CreateScrapPlasmaService(userId);
                    service.AutoScrapPlasma();
                }
            }
            catch (Exception ex)
            {
                e = true;
                // The message and stack trace are kept in the report and not rethrown.
                content = content + $"任务执行过程出现异常！异常信息：{ex.Message},堆栈信息：{ex.StackTrace}";
            }
            finally
            {
                if (!e)
                {
                    // The completion line names the station code, company name and station name,
                    // and it is added only when no exception occurred.
                    content = content + $"{ConfigHelper.StationCode}{ConfigHelper.CompanyName}{ConfigHelper.StationName}" + $"的定时任务ScrapPlasmaJob于{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}完成运行!";
                }

                lbg.Log(content);

                if (ConfigHelper.JobEmailEnable)
                {
                    // Recipient lists are comma-separated, and any empty entries are removed.
                    List<string> toList = ConfigHelper.JobEmailToList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    List<string> ccList = ConfigHelper.JobEmailCCList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    EmailHelper.SendMail(toList, ccList, content, $"{DateTime.Now.ToString("yyyy-MM-dd")}-{ConfigHelper.StationCode}-自动报废超过检疫期的血浆定时任务ScrapPlasmaJob运行提醒", "service@mail.example");                
                }


                // This closes the log group that was opened at the start of Execute.
                lbg.End();
            }

        }
    }
}
