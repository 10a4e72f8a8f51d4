/*
 * Serves the device check pages. Index and ReportIndex pass the query model's date range, type and
 * criteria to the device check service, map each returned DTO with ModelTransfer, and put the rows
 * and the query model into ViewBag. Create fills the form's device list, Save sends a new check to
 * the service, and Info loads one check by id. Save leaves its result text in
 * TempData["ErrorMsg"], and the next Create or Index request shows it.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.Devices;
using CALNELIA.Service;
using CALNELIA.Service.Material.Devices;
using CALNELIA.Web.Areas.Devices.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.enums;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Devices.Controllers
{
    /// <summary>
    /// 设备点检
    /// </summary>
    public class DeviceCheckController : BaseController
    {
        public override string ViewPower => "DeviceCheckView";

        /// <summary>
        /// 设备点检首页
        /// </summary>
        public ActionResult Index(QueryDeviceCheckModel model)
        {
            int total;
            var listModel = new List<DeviceCheckModel>();
            // Offset and Limit go to the service for paging, and total comes back through the out
            // parameter, so the view gets both the rows and the overall count.
            var list = ServiceManagerFactory.CreateDeviceCheckService(UserGuid).GetAllDeviceCheckList(model.From,model.To,model.Offset,model.Limit,out total, model.Type, model.Crteria);
            foreach (var dto in list)
            {
                listModel.Add(ModelTransfer.DeviceCheckTransfer(dto));
            }
            model.Total = total;
            ViewBag.DeviceCheckList = listModel;
            // Device type filter options come from the "DeviceType" configuration group, and this
            // call passes Guid.Empty instead of UserGuid.
            ViewBag.DeviceTypeOptions = ServiceManagerFactory.CreateConfigurationService(Guid.Empty).GetConfiguratuinByGroup("DeviceType").ToList();
            ViewBag.QueryModel = model;
            // Reading TempData marks the entry for removal, so a message left by Save appears
            // once.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        /// <summary>
        /// 打开新建
        /// </summary>
        public ActionResult Create(DeviceCheckModel model)
        {
            if (model.DeviceInfo==null)
            {
                // A bound model with no DeviceInfo gets an empty one, so the view can read its
                // fields without a null check.
                model.DeviceInfo = new DeviceInfoModel();
            }
            IDeviceInfoService svc = ServiceManagerFactory.CreateDeviceInfoService(UserGuid);
            var list = svc.GetDeviceInfoList(true, model.SearchType);
            var infoList= list.Select(x => ModelTransfer.DeviceInfoTransfer(x)).ToList();
            ViewBag.InfoList = infoList;
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View(model);
        }

        /// <summary>
        /// 提交新建
        /// </summary>
        public ActionResult Save(DeviceCheckModel model)
        {
            try
            {
                var dto = ServiceManagerFactory.CreateDeviceCheckService(UserGuid).CreateDeviceCheck(ModelTransfer.DeviceCheckTransfer(model));
        
                // TempData survives the redirect below, but ViewBag is lost with it.
                TempData["ErrorMsg"] = "新建成功";
                TempData["CreateSuccess"] = true;
                ViewBag.ErrorMsg = "新建成功";
                return SaveAutoRedirect(ViewAction.Create.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ViewBag.ErrorMsg = "新建失败，请重新尝试提交，如果多次失败，请联系管理员。";
                // The failure path renders the Create view without going back through Create, so
                // InfoList is set to an empty list here and the form has no device choices.
                ViewBag.InfoList = new List<DeviceInfoModel>();
                return View(ViewAction.Create.ToString(), model);
            }
        }

        /// <summary>
        /// 编辑
        /// </summary>
        [HttpGet]
        public ActionResult Info(Guid id)
        {
            IDeviceCheckService svc = ServiceManagerFactory.CreateDeviceCheckService(UserGuid);
            var dto = svc.GetDeviceCheck(id);
            DeviceCheckModel model = ModelTransfer.DeviceCheckTransfer(dto);
            return View(model);
        }

        public ActionResult ReportIndex(QueryDeviceCheckModel model)
        {
            int total;
            // The report query passes no Offset or Limit.
            var list = ServiceManagerFactory.CreateDeviceCheckService(UserGuid).GetAllDeviceCheck(model.From, model.To, out total, model.Type, model.Crteria);
            var data = new List<DeviceCheckModel>();
            if (list.Count!=0)
            {
                foreach (var one in list)
                {
                    var reModel = ModelTransfer.DeviceCheckTransfer(one);
                    data.Add(reModel);
                }
            }
            model.Total = total;
            ViewBag.DeviceCheckList = data;
            ViewBag.QueryModel = model;
            return View(model);
        }
    }
}
