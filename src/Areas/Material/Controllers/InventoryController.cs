/*
 * Shows stock for a filter model, as per-lot detail rows or as summed rows depending on
 * ShowDetail. With no bound model no query runs and a null list goes to the transfer.
 */
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System.Collections.Generic;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class InventoryController : MaterialBaseController
    {
        public override string ViewPower => "InventoryView";

        public ActionResult Index(RepoModel model)
        {
            IList<InventoryDTO> lst = null;
            if (null != model)
            {
                // Read on every request with a model, though only the detail query uses it.
                var requireLotNumber = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.UseLotnumberManagement, null);

                if (model.ShowDetail)
                {
                    lst = ServiceManagerFactory.CreateInventoryService(UserGuid).GetInventoryList(model.Id,
                       model.CategoryId, requireLotNumber);
                }
                else
                {
                    lst = ServiceManagerFactory.CreateInventoryService(UserGuid).GetInventorySum(model.Id,
                      model.CategoryId);
                }
            }
            ViewBag.Inventory = ModelTransfer.InventoriesTransfer(lst);

            return View(model);
        }
    }
}
