/*
 * Serves the device-accept (领用) pages and JSON endpoints of the Devices area. Index pages through
 * accept records and fills in each accepting user's name, and Create returns its view. The Get*
 * actions return device types, device statuses and candidate devices as JSON. SaveAccept turns
 * posted devices into one accept record, and Info shows a single record. Each action creates the
 * services it needs through ServiceManagerFactory with the current UserGuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.Devices;
using CALNELIA.Service;
using CALNELIA.Service.Material.Devices;
using CALNELIA.Utility;
using CALNELIA.Web.Areas.Devices.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Devices.Controllers
{
    /// <summary>
    /// 物料设备领用控制器
    /// </summary>
    public class DeviceAcceptController : BaseController
    {
        public override string ViewPower => "DeviceAcceptView";

        /// <summary>
        /// 领用记录
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Index(QueryDeviceAcceptModel model)
        {
            int total;
            // The date range and paging values are passed unchanged, and the service reports the
            // full match count through total.
            var deviceAcceptList = ServiceManagerFactory.CreateDeviceAcceptService(UserGuid).GetAllDeviceAccept(model.From, model.To, model.Offset, model.Limit, out total);
            var list = deviceAcceptList.Select(x => ModelTransfer.DeviceAcceptTransfer(x)).ToList();
            // Runs one user lookup per record on the page. Every record must carry an AcceptUserId
            // because .Value is read. A lookup that returns null leaves the name null instead of
            // failing.
            list.ForEach(accept =>
            {
                var user = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetUserById(accept.AcceptUserId.Value);
                accept.AcceptUserId_Name = user?.Name;
            });
            // The view reads the count and query model to render the paging controls.
            model.Total = total;
            ViewBag.QueryModel = model;
            ViewBag.DeviceAcceptList = list;
            return View(model);
        }
        /// <summary>
        /// 领用
        /// </summary>
        /// <returns></returns>
        public ActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// 获取设备类型列表
        /// </summary>
        /// <returns></returns>
        public ActionResult GetDeviceTypeList()
        {
            // The configuration group name "DeviceType" selects which entries are returned as
            // device types.
            var list = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("DeviceType").ToList();
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 获取设备状态列表
        /// </summary>
        /// <returns></returns>
        public ActionResult GetDeviceStatusList()
        {
            var list = Utility.Extensions.EnumToDictionary<Utility.Enum.DeviceStatusEnum>();
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 领用查询
        /// </summary>
        /// <returns></returns>
        public ActionResult GetDeviceInfoList(string searchType)
        {
            IDeviceInfoService deviceInfoService = ServiceManagerFactory.CreateDeviceInfoService(UserGuid);
            // searchType is passed through as given, together with a fixed false first argument.
            var deviceInfoList = deviceInfoService.GetDeviceInfoList(false, searchType);
            var list = deviceInfoList.Select(x => ModelTransfer.DeviceInfoTransfer(x)).ToList();
            // Fills the display text from the enum's description so the client does not have to
            // map status values.
            list.ForEach(x => x.Status_Name = x.Status.ToDescription());
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 领用保存
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        [HttpPost] 
        public ActionResult SaveAccept(List<DeviceInfoModel> items)
        {
            var deviceAcceptService = ServiceManagerFactory.CreateDeviceAcceptService(UserGuid);

            List<DeviceAcceptItemDTO> acceptItems = new List<DeviceAcceptItemDTO>();
            // Each posted device becomes one item holding the converted device, its id and the
            // status it had when posted.
            items.ForEach(item =>
            {
                acceptItems.Add(new DeviceAcceptItemDTO()
                {
                    DeviceInfo = ModelTransfer.DeviceInfoTransfer(item),
                    DeviceInfoId = item.Id,
                    Status = item.Status,
                });
            });

            // The accepting user is always the current user and the date comes from the server
            // clock, so the client cannot set either.
            DeviceAcceptDTO accept = new DeviceAcceptDTO()
            {
                AcceptUserId = UserGuid,
                AcceptDate = DateTime.Now,
                DeviceAcceptItems = acceptItems
            };

            // The saved record returned by the service is sent back as JSON.
            DeviceAcceptDTO data = deviceAcceptService.SaveDeviceAccept(accept);
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 设备明细
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Info(Guid id)
        {
            IDeviceAcceptService deviceInfoService = ServiceManagerFactory.CreateDeviceAcceptService(UserGuid);
            DeviceAcceptDTO entity = deviceInfoService.GetAccept(id);
            DeviceAcceptModel model = ModelTransfer.DeviceAcceptTransfer(entity);
            // The name is read straight from the lookup result, so both AcceptUserId and the user
            // it points to must exist.
            model.AcceptUserId_Name = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetUserById(model.AcceptUserId.Value).Name;
            return View(model);
        }
    }
}
