/*
 * Exposes Redis cache inspection as MVC actions returning JSON: searching keys by pattern, reading
 * one key's string value, and deleting one key, each on a chosen database index (default
 * DbDefault) through the shared CacheHelper instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.Redis;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Controllers
{
    /// <summary>
    /// 缓存控制器  2019/07/08
    /// </summary>
    public class CacheController : BaseController
    {
        public override string ViewPower
        {
            get { return "System_Admin"; }
        }

        /// <summary>
        /// 首页
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 查看Key
        /// </summary>
        public ActionResult Search(string pattern, DatabaseIndexEnum dbIndex = DatabaseIndexEnum.DbDefault)
        {
            // Each key from ListKeys is converted with ToString, so the JSON is a plain string
            // array.
            var jsonArray = CacheHelper.GetInstance().ListKeys(pattern,dbIndex).ToList().Select(e => e.ToString());

            // AllowGet is required because MVC's Json result rejects GET requests by default.
            return Json(jsonArray, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 查看Value
        /// </summary>
        public ActionResult Value(string key, DatabaseIndexEnum dbIndex = DatabaseIndexEnum.DbDefault)
        {
            return Json(CacheHelper.GetInstance().GetStr(key, dbIndex), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 删除Key
        /// </summary>
        [HttpDeleteAttribute]
        public ActionResult Remove(string key, DatabaseIndexEnum dbIndex = DatabaseIndexEnum.DbDefault)
        {
            // The single key becomes a one-element array for Remove.
            var keys = new List<string> { key }.Select(e => e).ToArray();

            // No AllowGet here, since this action only answers HTTP DELETE.
            return Json(CacheHelper.GetInstance().Remove(dbIndex, keys));
        }
    }
}
