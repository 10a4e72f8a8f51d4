/*
 * Replays sample records that were saved as JSON files in a configured directory, as a scheduled
 * Quartz job. Each file is read, and a sample is created through the packaging service only if the
 * matching registration has none yet. The file is then deleted. A file that fails is logged and
 * left in place, so a later run retries it.
 */
using CALNELIA.Utility;
using CALNELIA.Service;
using Quartz;
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CALNELIA.DTO.Plasma;

namespace CALNELIA.Web.Infrastructure.Jobs
{
    /// <summary>
    /// 在数据库停止访问之后数据回写之前会有部分的数据记录产生了缺失，
    /// 这种缺失的记录会被记录在文件之内，此类的作用是执行定时任务按文件回写缺失的数据记录
    /// </summary>
    public class CreateMissingSamplesJob : LogBase, IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            // A new GUID tags every line of this run, and the finally block closes the group.
            LogByGroup groupLog = new LogByGroup(Log, Guid.NewGuid().ToString()).Start();

            try
            {
                groupLog.Log("CreateMissingSamples Start");

                string path = Redis.CacheHelper.FilePath;
                // An empty path skips the scan, but the run still logs Finished.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    string[] files = Directory.GetFiles(path);
                    foreach (string file in files)
                    {
                        try
                        {
                            // The stream is read fully and closed before processing, so no handle
                            // stays open when File.Delete runs.
                            FileStream fs = new FileStream(file, FileMode.Open);
                            StreamReader sr = new StreamReader(fs);
                            string content = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                            fs.Close();
                            fs.Dispose();
                            dynamic obj = JsonConvert.DeserializeObject<object>(content);
                            groupLog.Log(content, NLog.LogLevel.Debug);
                            // Fields are read dynamically, so a missing or unconvertible field
                            // throws into the per-file catch.
                            Guid clientCode = obj.UserId;
                            IPackagingService service = ServiceManagerFactory.CreatePackagingService(clientCode);
                            string supplySn = (string)obj.SupplySn;
                            RegistrationDTO regist = ServiceManagerFactory.CreateRegistrationService(clientCode).GetRegistration(supplySn);
                            // This check stops a reprocessed file from creating a second sample;
                            // the file is deleted either way.
                            if (!regist.BloodSampleId.HasValue)
                            {
                                service.CreateSample((Guid)obj.Id, (string)obj.ReweightOperator, (string)obj.ReweightBranchCode, (string)obj.ReweightBranch);
                            }
                            // Deletion is reached only when every step before it succeeded.
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            groupLog.Log(string.Format("CreateMissingSamples Exception,File:{0},Message:{1},StackTrace:{2}", file, ex.Message, ex.StackTrace), NLog.LogLevel.Error);
                        }
                    }
                }

                groupLog.Log("CreateMissingSamples Finished");
            }
            catch (Exception ex)
            {
                // This catches failures outside the per-file loop, such as Directory.GetFiles on a
                // missing directory.
                groupLog.Log(string.Format("CreateMissingSamples Exception,Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace), NLog.LogLevel.Error);
            }
            finally
            {
                groupLog.End();
            }
        }
    }
}
