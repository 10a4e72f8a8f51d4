/*
 * Serves SystemInfo.Current, a CPU, memory and network snapshot, as JSON over GET.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Controllers
{
    public class HeartBeatController : Controller
    {
        public ActionResult Index()
        {
            return Json(SystemInfo.Current, JsonRequestBehavior.AllowGet);
        }
    }
}
