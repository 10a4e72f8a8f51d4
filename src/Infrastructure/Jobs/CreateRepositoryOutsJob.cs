using CALNELIA.Utility;
using Quartz;

namespace CALNELIA.Web.Infrastructure.Jobs
{
    public class CreateRepositoryOutsJob : LogBase, IJob
    {
        public void Execute(IJobExecutionContext context)
        {

        }
    }
}
