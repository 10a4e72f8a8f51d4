/*
 * An MVC controller for device records. Index lists a page of devices with the total count and
 * type options; Create and Save add a device; Edit loads and updates one; Info shows one with the
 * accepting user's name filled in. Actions get their services from ServiceManagerFactory, mostly
 * for the current UserGuid, and convert DTOs to view models through ModelTransfer. Save passes its
 * message to the next page through TempData.
 */
using CALNELIA.DTO.Plasma.Devices;
using CALNELIA.Service;
using CALNELIA.Service.Material.Devices;
using CALNELIA.Service.UserMgm;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Devices.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Devices.Controllers
{
    public class DeviceInfoController : CALNELIA.Web.Controllers.BaseController
    {
        public override string ViewPower => "DeviceInfoView";

        public ActionResult Index(QueryDeviceInfoModel model)
        {
            int total;
            IDeviceAcceptService acceptService = ServiceManagerFactory.CreateDeviceAcceptService(this.UserGuid);
            IList<DeviceInfoModel> deviceInfoModelList = new List<DeviceInfoModel>();

            // Fetches the page given by Offset and Limit, filtered by the From/To range, Type and
            // Crteria. The out total is stored in model.Total below so the view can page.
            var users = ServiceManagerFactory.CreateDeviceInfoService(this.UserGuid).GetAllDeviceInfo(
                model.From, model.To, model.Offset, model.Limit, out total,
                model.Type,
                model.Crteria);
            foreach (DeviceInfoDTO item in users)
            {
                deviceInfoModelList.Add(ModelTransfer.DeviceInfoTransfer(item));
            }
            ViewBag.DeviceInfoList = deviceInfoModelList;
            // Device type choices come from the DeviceType configuration group, read with
            // Guid.Empty instead of the current user.
            ViewBag.DeviceTypeOptions = ServiceManagerFactory.CreateConfigurationService(Guid.Empty).GetConfiguratuinByGroup("DeviceType").ToList();
            model.Total = total;
            ViewBag.QueryModel = model;
            // Picks up a message left by an earlier request, because TempData survives a redirect
            // while ViewBag does not.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];

            return View();
        }

        public ActionResult Create()
        {
            DeviceInfoModel deviceInfoModel = new DeviceInfoModel();
            // Shows the message Save put in TempData before redirecting back here.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View(deviceInfoModel);
        }

        public ActionResult Save(DeviceInfoModel info)
        {
            // Created is overwritten with the server time before saving, whatever the form posted.
            info.Created = DateTime.Now;
            info.CreatorId = Guid.Empty;
            try
            {
                DeviceInfoDTO dto = ServiceManagerFactory.CreateDeviceInfoService(UserGuid).CreateDeviceInfo(
                   ModelTransfer.DeviceInfoTransfer(info));

                TempData["ErrorMsg"] = "新建成功";
                TempData["CreateSuccess"] = true;
                ViewBag.ErrorMsg = "新建成功";
                // A metered device adds its MeterageUnit to the MeterageUnit configuration group,
                // passing the unit for both value arguments. A failure there is only logged, so
                // the device stays created and the redirect still happens.
                if (dto.IsMeterage)
                {
                    try
                    {
                       ServiceManagerFactory.CreateConfigurationService(UserGuid).AddConfiguration("MeterageUnit", dto.MeterageUnit, dto.MeterageUnit);
                    }
                    catch(Exception ex)
                    {
                       this.Log.Error(ex);
                    }
                }

                // Redirecting after the post keeps a browser refresh from resubmitting the form.
                // The success message travels in TempData.
                return RedirectToAction("Create");
            }
            catch(Exception ex)
            {
                // Any failure while creating the device re-renders Create with the posted values
                // so the user can submit again.
                this.Log.Error(ex);
                ViewBag.ErrorMsg = "新建失败，请重新尝试提交，如果多次失败，请联系管理员。";
                return View("Create", info);
            }
        }

        [HttpGet]
        public ActionResult Edit(Guid id)
        {
            // Loads the stored device and converts it into the model the Edit form binds to.
            IDeviceInfoService infoService = ServiceManagerFactory.CreateDeviceInfoService(UserGuid);
            DeviceInfoDTO dto = infoService.GetDeviceInfo(id);
            return View("Edit", ModelTransfer.DeviceInfoTransfer(dto));
        }

        /// <summary>
        /// Posted form handler. On success it returns to the list; on any exception it re-renders
        /// Edit with the submitted model and a message.
        /// </summary>
        public ActionResult Edit(DeviceInfoModel model)
        {
            DeviceInfoDTO dto = null;
            try
            {
                DeviceInfoDTO input = ModelTransfer.DeviceInfoTransfer(model);
                dto = ServiceManagerFactory.CreateDeviceInfoService(UserGuid).UpdateDeviceInfo(
                ModelTransfer.DeviceInfoTransfer(model));

                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                ViewBag.ErrorMsg = "新建失败";
                return View("Edit", model);
            }
        }

        [HttpGet]
        public ActionResult Info(Guid id)
        {
            IDeviceInfoService infoService = ServiceManagerFactory.CreateDeviceInfoService(UserGuid);
            DeviceInfoDTO dto = infoService.GetDeviceInfo(id);
            DeviceInfoModel model = ModelTransfer.DeviceInfoTransfer(dto);
            // Looks up a name only when DeviceAccept exists and has a non-empty AcceptUserId. For
            // example, a null or Guid.Empty AcceptUserId leaves AcceptUserId_Name unset.
            if (model.DeviceAccept != null
                && model.DeviceAccept.AcceptUserId != null
                && model.DeviceAccept.AcceptUserId != Guid.Empty)
            {
                var userService = ServiceManagerFactory.CreateUserManagementService(UserGuid);
                var user = userService.GetUserById(model.DeviceAccept.AcceptUserId.Value);
                model.DeviceAccept.AcceptUserId_Name = user.Name;
            }
            return View(model);
        }
    }
}
