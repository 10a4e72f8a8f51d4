/*
 * Quartz job type that gets logging from LogBase; its Execute method performs no steps and returns
 * a completed task.
 */
using CALNELIA.Utility;
using Quartz;
using System.Threading.Tasks;

namespace CALNELIA.Web.Infrastructure.Jobs
{
    public class CreateRepositoryOutsJob : LogBase, IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {

        }
    }
}
