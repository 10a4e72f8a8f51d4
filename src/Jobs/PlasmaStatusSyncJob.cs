/*
 * Quartz job that finds injection records not yet handled. When a record's injection count reaches
 * the threshold of its vaccine, it switches the archive's template plasma type and calls
 * HandleInject on each injection record of that archive. Records are grouped by injection date,
 * and each group runs on its own task. The tasks share the services, the vaccine list and a text
 * report guarded by a lock. After all tasks finish, the report is logged and, if enabled, mailed.
 */
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service;
using CALNELIA.Utility;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALNELIA.Web.Jobs
{
    public class PlasmaStatusSyncJob : LogBase, IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            // Started with a fresh GUID as its group key; it is ended in the finally block after
            // logging and mailing.
            var groupLog = new LogByGroup(Log, Guid.NewGuid().ToString()).Start();
            var hasError = false;
            var report = string.Format("当前时间{0},", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff")) + "准备开始执行变更浆员献浆类型的Job=>PlasmaStatusSyncJob" + "\r\n";


            try
            {
                var injectInfoService = ServiceManagerFactory.CreateInjectInfoService(Guid.Empty);
                var archiveService = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                //1. 获取未处理的注射信息
                IList<InjectInfoDTO> infos = injectInfoService.GetInjectInfosNotHandled();
                report = report + "取出未处理的注射信息,数量为" + infos.Count + "\r\n";
                var vaccines = ServiceManagerFactory.CreateVaccineService(Guid.Empty).GetAllVaccines();
                //根据注射日期分组，每组用一个线程处理
                var items = infos.GroupBy(x => new { x.InjectDate }).Select(group => new { Key = group.Key, Data = group.ToList() }).ToList();

                IList<Task> tasks = new List<Task>();
                // Tasks run in parallel, so appends to report and sets of hasError inside them go
                // through this lock.
                var reportLock = new object();

                foreach (var item in items)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        #region set step1
                        foreach (InjectInfoDTO dto in item.Data)
                        {
                            try
                            {
                                foreach (var vaccine in vaccines)
                                {
                                    // A vaccine with Times 3 matches a record of that vaccine with
                                    // InjectTimes 3 or more. If several vaccines match, each
                                    // update runs in list order, so the last one sets the type.
                                    if (dto.InjectTimes >= vaccine.Times && dto.VaccineId == vaccine.Id)
                                    {
                                        var archive = archiveService.GetArchiveByArchiveId(dto.ArchiveId);
                                        //2. 更新ArchiveDTO 信息
                                        archive.TemplatePlasmaType = vaccine.Type;
                                        // These two assignments only change the loaded object; the
                                        // update call receives just the id and the type.
                                        archive.PlasmaTypeTestCount = 0;
                                        archiveService.UpdateArchiveTemplatePlasmaType(archive.Id, vaccine.Type);
                                        //3. 更新当前档案的注射信息
                                        var injects = injectInfoService.GetInjectInfoByArchiveId(archive.Id, -1);
                                        foreach (var inject in injects)
                                        {
                                            var success = injectInfoService.HandleInject(inject.Id);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing record is reported, and the loop moves on to the next
                                // record of the group.
                                lock (reportLock)
                                {
                                    hasError = true;
                                    report = report + string.Format("处理注射信息(档案{0})时出现异常！异常信息：{1},堆栈信息：{2}", dto.ArchiveId, ex.Message, ex.StackTrace) + "\r\n";
                                }
                            }
                        }
                        #endregion
                    });
                    tasks.Add(task);
                }

                // Blocks until every date group is done, so the report is complete before the
                // finally block reads it.
                Task.WaitAll(tasks.ToArray());
            }
            catch (Exception ex)
            {
                hasError = true;
                report = report + string.Format("任务执行过程出现异常！异常信息：{0},堆栈信息：{1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                // The completion line is added only when neither a record nor the job as a whole
                // failed.
                if (!hasError)
                {
                    report = report + string.Format("{0}", ConfigHelper.StationCode) + string.Format("的定时任务PlasmaStatusSyncJob于{0}完成运行!", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                groupLog.Log(report);
                if (ConfigHelper.JobEmailEnable)
                {
                    // Recipients come from comma-separated settings; empty entries are dropped.
                    List<string> emailTolist = ConfigHelper.JobEmailToList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    List<string> emailCClist = ConfigHelper.JobEmailCCList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    EmailHelper.SendMail(emailTolist, emailCClist, report, DateTime.Now.ToString("yyyy-MM-dd") + "-" + ConfigHelper.StationCode + "-变更浆员献浆类型定时任务PlasmaStatusSyncJob运行提醒", "support@vendor.example");
                }
                groupLog.End();
            }
        }
    }
}
