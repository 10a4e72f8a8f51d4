/*
 * Abstract, authorization-protected base for blood-test controllers; each time a controller is
 * created, its constructor reads the real-time HIV status setting.
 */
using CALNELIA.Service;
using CALNELIA.Web.Controllers;
using System;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    /// <summary>
    /// 检测基础控制器
    /// </summary>
    [AuthorizeAttribute]
    public abstract class BloodTestBaseController : BaseController
    {
        public BloodTestBaseController()
        {
       
            // Each controller instance creates its own setting service, keyed with Guid.Empty.
            CALNELIA.Service.ISettingService iSettingService = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(Guid.Empty);

            // 判断是否是实时状况
           iSettingService.GetShowHivRealStatus();
        }

    }
}
