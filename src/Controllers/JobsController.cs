/*
 * Lets web requests drive the scheduled jobs held by JobConfig. Pause, Resume, Clear and Restart
 * each call the matching JobConfig method and then redirect back to Index. Status returns the job
 * list as JSON.
 */
using System.Web.Mvc;
using CALNELIA.Service.Quartz;

namespace CALNELIA.Web.Controllers
{
    /// <summary>
    /// Job控制器
    /// </summary>
    public class JobsController : BaseController
    {
        public override string ViewPower
        {
            get { return ""; }
        }

        /// <summary>
        /// 首页
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 暂停计划任务
        /// </summary>
        /// <returns></returns>
        public ActionResult Pause()
        {
            JobConfig.Pause();
            // Redirecting instead of rendering a view means a browser refresh reloads Index rather
            // than repeating the scheduler command.
            return RedirectToAction("Index");
        }

        /// <summary>
        /// 恢复计划任务
        /// </summary>
        /// <returns></returns>
        public ActionResult Resume()
        {
            JobConfig.Resume();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// 清除计划任务
        /// </summary>
        /// <returns></returns>
        public ActionResult Clear()
        {
            JobConfig.Clear();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// 重启计划任务
        /// </summary>
        /// <returns></returns>
        public ActionResult Restart()
        {
            JobConfig.Restart();
            return RedirectToAction("Index");
        }


        /// <summary>
        /// 计划任务状态
        /// </summary>
        /// <returns></returns>
        public ActionResult Status()
        {
            // AllowGet is required because MVC's Json result rejects GET requests by default, and
            // this action carries no attribute restricting it to POST.
            return Json(JobConfig.ListJobs(), JsonRequestBehavior.AllowGet);
        }
    }
}
