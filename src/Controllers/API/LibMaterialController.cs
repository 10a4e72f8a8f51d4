/*
 * Two POST endpoints that report inventories of materials, with each row naming its goods as the
 * goods-group name and producer name joined by a hyphen. The first finds the repository whose name
 * is held in the BloodTestDeptRepo setting and lists its inventories that match one batch number.
 * The second loads inventories for a list of batch ids. Both resolve goods, group and producer for
 * each row and drop any row whose lookup throws. Both always answer with status 200 and put
 * failures in the response model's message fields instead.
 */
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Models;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace CALNELIA.Web.Controllers.API
{
    public class LibMaterialController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage GetMaterialInventoriesInfo(LibAsyncMaterialInventoriesRequestModel model)
        {
            // Message starts as a success text and the list starts empty, so a request that
            // matches no batch returns an empty list with that text.
            LibAsyncMaterialInventoriesReponseModel result = new LibAsyncMaterialInventoriesReponseModel()
            {
                Message = "获取成功",
                LibAsyncMaterialInventoriesDatas = new System.Collections.Generic.List<LibAsyncMaterialInventoriesDataModel>()
            };
            try
            {
                var inspectionStoreHouseName = ServiceManagerFactory.CreateSettingService(Guid.Empty).GetStringValue(SettingKeyEnum.BloodTestDeptRepo);
                // A blank or whitespace setting throws here, and the general catch below then puts
                // this text into Message.
                if (string.IsNullOrWhiteSpace(inspectionStoreHouseName))
                {
                    throw new Exception("未配置检验科科室名称参数BloodTestDeptRepo");
                }
                // A RepositoryNotFoundException from this lookup is caught below and answered with
                // a fixed message; rows are only added inside the loop, so the list stays empty in
                // that case.
                RepositoryDTO repository = ServiceManagerFactory.CreateRepositoryService(Guid.Empty).GetRepositoryByName(inspectionStoreHouseName);
                var repositoryId = repository.Id;
                var inventories = ServiceManagerFactory.CreateInventoryService(Guid.Empty).GetInventoryList(repositoryId);
                foreach (var inventory in inventories.Where(t => t.Batch == model.BatchNum))
                {
                    LibAsyncMaterialInventoriesDataModel libAsyncMaterialInventoriesData = new LibAsyncMaterialInventoriesDataModel()
                    {
                        InventoriesId = inventory.Id.ToString(),
                        BatchNum = inventory.Batch,
                        Quantity = inventory.Quantity
                    };
                    // Each row has its own try, so a failed goods, group or producer lookup skips
                    // only that row and the remaining rows are still listed.
                    try
                    {
                        var goods = ServiceManagerFactory.CreateGoodsService(Guid.Empty).Get(inventory.GoodsId);
                        var goodsGroup = ServiceManagerFactory.CreateGoodsService(Guid.Empty).GetGoodsGroup(goods.GoodsGroup.Id);
                        var producer = ServiceManagerFactory.CreateProducerService(Guid.Empty).Get(goods.Producer.Id);
                        // For example, group name A and producer name B give the goods name A-B.
                        libAsyncMaterialInventoriesData.GoodsName = string.Format("{0}-{1}", goodsGroup.Name, producer.Name);
                        result.LibAsyncMaterialInventoriesDatas.Add(libAsyncMaterialInventoriesData);
                    }
                    catch (GoodsNotFoundException) { continue; }
                    catch(Exception) { continue; }
                }
            }
            catch (RepositoryNotFoundException)
            {
                result.Message = "获取检验科仓库信息失败";
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
            }
            return SuccessResponse<LibAsyncMaterialInventoriesReponseModel>(result);
        }

        [HttpPost]
        public HttpResponseMessage CheckMaterialInventoriesQuantity(LibCheckMaterialInventoriesQuantityRequestModel model)
        {
            // The defaults describe a passed check; Inventories stays null unless at least one
            // inventory is found.
            LibCheckMaterialInventoriesQuantityResponseModel responseModel = new LibCheckMaterialInventoriesQuantityResponseModel
            {
                Success = true,
                ErrorMsg = "核对通过",
                Inventories = null
            };
            try
            {
                var inventories = ServiceManagerFactory.CreateInventoryService(Guid.Empty).GetInventoriesByBatchIdList(model.BatchIdList);

                // An empty result throws, so the catch below marks the response failed with that
                // message. A non-empty result in which every row fails its lookup still reports
                // success, with an empty list.
                if (inventories.Count > 0)
                {
                    responseModel.Inventories = new System.Collections.Generic.List<LibAsyncMaterialInventoriesDataModel>();
                    foreach (var inventory in inventories)
                    {
                        try
                        {
                            var inventoryModel = new LibAsyncMaterialInventoriesDataModel
                            {
                                BatchNum = inventory.Batch,
                                InventoriesId = inventory.Id.ToString(),
                                Quantity = inventory.Quantity
                            };
                            var goods = ServiceManagerFactory.CreateGoodsService(Guid.Empty).Get(inventory.GoodsId);
                            var goodsGroup = ServiceManagerFactory.CreateGoodsService(Guid.Empty).GetGoodsGroup(goods.GoodsGroup.Id);
                            var producer = ServiceManagerFactory.CreateProducerService(Guid.Empty).Get(goods.Producer.Id);
                            inventoryModel.GoodsName = string.Format("{0}-{1}", goodsGroup.Name, producer.Name);
                            responseModel.Inventories.Add(inventoryModel);
                        }
                        catch (GoodsNotFoundException) { continue; }
                        catch (Exception) { continue; }
                    } 
                }
                else
                {
                    throw new Exception("无法通过物资库存ID获取到物资库存明细信息");
                }
            }
            catch (Exception ex)
            {
                responseModel.Success = false;
                responseModel.ErrorMsg = string.Format("{0}", ex.Message);
            }
            return SuccessResponse<LibCheckMaterialInventoriesQuantityResponseModel>(responseModel);
        }
    }
}
