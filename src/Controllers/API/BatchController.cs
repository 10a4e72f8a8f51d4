/*
 * Exposes microplate inventory queries. The batch detail lookup reads the inventory repository
 * name and eight test material names from settings and passes them to the inventory service. The
 * goods-group and inventory lookups call that service directly. RepositoryName gathers the
 * settings, returning the repository name and passing the material names back through an out DTO.
 */
using CALNELIA.DTO.Microplate;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace CALNELIA.Web.Controllers.API
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    ///     Represents a BatchController.
    /// </summary>
    public class BatchController : BaseApiController
    {
        /// <summary>
        /// The posted model is not read; the repository and material names all come from settings.
        /// </summary>
        [System.Web.Mvc.HttpPostAttribute]
        public HttpResponseMessage Batch(MicroplateBatchModel model)
        {
            MicroplateBatchDTO dto;
            string repositoryName = RepositoryName(out dto);

            var result = ServiceManagerFactory.CreateInventoryService().GetInventoryDetailForMicroplate(repositoryName, dto);

            return SuccessResponse(result);
        }

        /// <summary>
        /// Also ignores its model and returns the service's goods groups.
        /// </summary>
        [System.Web.Mvc.HttpPostAttribute]
        public HttpResponseMessage GoodsGroup(MicroplateBatchModel model)
        {
            var result = ServiceManagerFactory.CreateInventoryService().GetGoodsGroupsForMicroplate();

            return SuccessResponse(result);
        }

        /// <summary>
        /// Within this controller, only this action takes its repository name from the request
        /// rather than from settings.
        /// </summary>
        [System.Web.Mvc.HttpPostAttribute]
        public HttpResponseMessage Inventory(MicroplateBatchModel model)
        {
            var result = ServiceManagerFactory.CreateInventoryService().GetInventoryForMicroplate(model.RepositoryName);

            return SuccessResponse(result);
        }

        /// <summary>
        /// Each setting is looked up by its enum member name. The repository name is the return
        /// value, and the out DTO is assigned on every normal return, so callers can use both.
        /// </summary>
        private static string RepositoryName(out MicroplateBatchDTO dto)
        {
            var serviceManager = ServiceManagerFactory.CreateSettingService();
            var repositoryName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_INVENTORY_REPOSITORY_NAME);
            var hbMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_HB_MATERIAL_NAME);
            var altMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_ALT_MATERIAL_NAME);
            var hbsAgMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_HBSAG_MATERIAL_NAME);
            var hcvAbMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_HCV_MATERIAL_NAME);
            var tpMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_TP_MATERIAL_NAME);
            var proMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_PRO_MATERIAL_NAME);
            var hivAbMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_HIV_MATERIAL_NAME);
            var syhiliscMaterialName = GetStringValue(serviceManager, SettingKeyEnum.MK_INSPECT_SYHILISC_MATERIAL_NAME);

            dto = new MicroplateBatchDTO
            {
                HBMaterialName = hbMaterialName,
                ALTMaterialName = altMaterialName,
                HBsAgMaterialName = hbsAgMaterialName,
                HCVAbMaterialName = hcvAbMaterialName,
                TPMaterialName = tpMaterialName,
                PROMaterialName = proMaterialName,
                HIVAbMaterialName = hivAbMaterialName,
                SyhiliscMaterialName = syhiliscMaterialName,
            };

            return repositoryName;
        }

        /// <summary>
        /// Settings are keyed by string, so the enum member's name itself, such as
        /// MK_INSPECT_HB_MATERIAL_NAME, is the lookup key.
        /// </summary>
        private static string GetStringValue(ISettingService settingService, SettingKeyEnum keyEnum)
        {
            return settingService.GetStringValue(keyEnum.ToString());
        }
    }
}
