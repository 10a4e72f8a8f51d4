/*
 * Drains a queue of archive-approval messages in batches. Each fetched item is logged as JSON,
 * passed to the archive service's Approve, and removed from the queue once Approve returns.
 * Fetching repeats until a batch comes back empty, and all log lines share one group identifier.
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
using System.Web;
using System.Web.UI;

namespace CALNELIA.Web.Infrastructure.Jobs
{
    public class ApplySyncJob : LogBase, IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            var logBatch = new LogByGroup(Log, Guid.NewGuid().ToString()).Start();
            try
            {
                logBatch.Log("ApplySync Start");

                using (var queue = new QueueHelper())
                {
                    var apiQueue = new QueueImpl(ConfigHelper.CloudPlatformToken.ToString(), 10);

                    var iArchiveService = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                    IList<QueueData<ApproveArchiveDto>> models;
                    do
                    {
                        // models is declared outside the loop so the while condition can test the
                        // last batch; an empty batch ends the draining.
                        models = queue.GetList<ApproveArchiveDto>(apiQueue);
                        foreach (var item in models)
                        {
                            try
                            {
                                var jsonString = JsonConvert.SerializeObject(item);
                                logBatch.Log("ArchiveApply working:" + jsonString);
                                bool b = iArchiveService.Approve(item.Data);
                                // This logs Approve's return value; the delete below runs whenever
                                // Approve does not throw, whether it returned true or false.
                                logBatch.Log("ArchiveApply deleted:" + b);
                                //删除队列 
                                queue.Delete(item.DeliverTag);
                            }
                            catch (Exception ex)
                            {
                                // A failing item is logged by message only and is not deleted; the
                                // loop moves on to the next item.
                                logBatch.Log(string.Format("error+{0}", ex.Message));
                            }
                        }
                    } while (models.Count > 0);
                }
                logBatch.Log("ApplySync Finished");
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-item handler, such as opening the queue or
                // fetching a batch, and logs them at Error level.
                logBatch.Log(string.Format("ApplySyncJob Exception,Message:{0},StackTrace:{1}",
                    ex.Message, ex.StackTrace),
                    NLog.LogLevel.Error);
            }
            finally
            {
                logBatch.End();
            }
        }
    }
}
