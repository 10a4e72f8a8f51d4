/*
 * Manages goods groups and serves goods lists as JSON. Index, Create and Edit use a goods service
 * made per request from UserGuid and convert with ModelTransfer. When the service throws
 * GoodsGroupFoundException, the form comes back with an error message. GoodsList and
 * RepositoryGoodsList flatten each goods record, along with its group and producer, into
 * CategoryGoodsModel rows. The first lists the catalog goods of a category. The second lists stock
 * from either the main inventory or one repository.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Utility.Exception;
using CALNELIA.Service;
using CALNELIA.Web.Models;
using CALNELIA.Web.Infrastructure;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class GoodsController : MaterialBaseController
    {
        public override string ViewPower
        {
            get
            {
                // Several power names are given, separated by commas, instead of the single name
                // used by the category and producer controllers.
                return "GoodsView,PurchasePlanView,PurchasingInView,PurchasingOutView,ScrapView,ConsumeView,DeptInView,DeptOutView";
            }
        }

        public ActionResult Index(QueryWithoutCrteriaModel model)
        {
            // Minimum and maximum dates make the range cover every date, whatever the request
            // posted, and ShowTime is switched off for the view.
            model.From = DateTime.MinValue;
            model.To = DateTime.MaxValue;
            model.ShowTime = false;
            var count = 0;
            var goodsGroupList = ServiceManagerFactory.CreateGoodsService(UserGuid).GetGoodsGroupList(model.Crteria, model.From,model.To,model.Offset,model.Limit,out count);
            model.Total = count;
            ViewBag.Models = ModelTransfer.GoodsGroupListTransfer(goodsGroupList);
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(GoodsGroupModel model)
        {
            var msg = string.Empty;
            try
            {
                if (model != null)
                {
                    // Created, Creator and Updated are set on the view model before conversion,
                    // unlike the other material controllers, which stamp the DTO. Creator is the
                    // logged-in user's name.
                    model.Created = DateTime.Now;
                    model.Creator = User.UserName;
                    model.Updated = DateTime.Now;
                    var dto = ModelTransfer.GoodsGroupTransfer(model);

                    ServiceManagerFactory.CreateGoodsService(UserGuid).Create(dto);
                }
            }
            catch (GoodsGroupFoundException)
            {
                msg = "物资编码,物资名已存在,不能重复";
                ViewBag.ErrorMsg = msg;
                return View(model);
            }

            return RedirectToAction("Index");
        }

        public ActionResult Edit(Guid id)
        {
            try
            {
                var goodsGroup = ServiceManagerFactory.CreateGoodsService(UserGuid).GetGoodsGroup(id);

                return View(ModelTransfer.GoodsGroupTransfer(goodsGroup));

            }
            catch (GoodsGroupNotFoundException)
            {
                return RedirectToAction("Index");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(GoodsGroupModel model)
        {
            var msg = string.Empty;
            try
            {
                if (model != null)
                {
                    var dto = ModelTransfer.GoodsGroupTransfer(model);
                    // The Boolean result is not checked, so any update that does not throw
                    // redirects to Index.
                    var r = ServiceManagerFactory.CreateGoodsService(UserGuid).Update(dto);
                }
            }
            catch (GoodsGroupFoundException)
            {
                msg = "物资编码,物资名已存在,不能重复";
                // Category and Goodses are reloaded from the stored group by the posted Id, so the
                // redisplayed form shows them again next to the posted values.
                var goodsGroupDto = ServiceManagerFactory.CreateGoodsService(UserGuid).GetGoodsGroup(model.Id);
                var goodsGroup = ModelTransfer.GoodsGroupTransfer(goodsGroupDto);
                var goodsModels = ModelTransfer.GoodsListTransfer(goodsGroupDto.Goodses);
                model.Category = goodsGroup.Category;
                model.Goodses = goodsModels;
                ViewBag.ErrorMsg = msg;
                return View(model);
            }

            return RedirectToAction("Index");
        }

        public ActionResult GoodsList(Guid categoryId)
        {

            var goodsList = ServiceManagerFactory.CreateGoodsService(UserGuid).GetGoodsList(categoryId);
            IList<CategoryGoodsModel> goodsModels = new List<CategoryGoodsModel>();
            foreach (var goods in goodsList)
            {
                CategoryGoodsModel model = new CategoryGoodsModel();
                model.Code = goods.GoodsGroup.Code;
                model.Name = goods.GoodsGroup.Name;
                model.ProductorName = goods.Producer.Name;
                model.Specification = goods.GoodsGroup.Specification;
                model.Models = goods.GoodsGroup.Model;
                model.Unit = goods.GoodsGroup.Unit;
                model.Expired = goods.GoodsGroup.Expired;
                model.Status = goods.GoodsGroup.Status;
                model.PinYin = goods.GoodsGroup.PinYin;
                model.UpperLimit = goods.GoodsGroup.UpperLimit;
                // Catalog rows carry no stock, so Quantity is always zero in this list.
                model.Quantity = 0;
                model.Remark = goods.GoodsGroup.Remark;
                model.GoodsId = goods.Id;
                goodsModels.Add(model);

            }

            // AllowGet is required because MVC refuses to return JSON to a GET request by default.
            return Json(goodsModels, JsonRequestBehavior.AllowGet);
        }

        public ActionResult RepositoryGoodsList(Guid? repositoryId,Guid categoryId)
        {
            var iService = ServiceManagerFactory.CreateInventoryService(UserGuid);
            IList<CALNELIA.DTO.Plasma.Materials.InventoryDTO> goodsList;

            // With no repository, the main inventory detail for the category is used; otherwise
            // the service returns that repository's inventory for the category.
            if (!repositoryId.HasValue)
            {
                goodsList = iService.GetMainInventoryDetail(categoryId);
            }
            else
            {
                goodsList = iService.GetInventoryList(repositoryId.Value, categoryId, true);
            }


            IList<CategoryGoodsModel> goodsModels = new List<CategoryGoodsModel>();
            foreach (var goods in goodsList)
            {
                CategoryGoodsModel model = new CategoryGoodsModel();
                model.Code = goods.Goods.GoodsGroup.Code;
                model.Name = goods.Goods.GoodsGroup.Name;
                model.Price = goods.Price;
                model.ProductorName = goods.Goods.Producer.Name;
                model.Specification = goods.Goods.GoodsGroup.Specification;
                model.Models = goods.Goods.GoodsGroup.Model;
                model.Batch = goods.Batch;
                model.Unit = goods.Goods.GoodsGroup.Unit;
                model.Expired = goods.Goods.GoodsGroup.Expired;
                model.Status = goods.Goods.GoodsGroup.Status;
                model.PinYin = goods.Goods.GoodsGroup.PinYin;
                model.UpperLimit = goods.Goods.GoodsGroup.UpperLimit;
                // Quantity is rounded to one decimal and narrowed to float; for example, 12.46
                // becomes 12.5.
                model.Quantity = (float)Math.Round(goods.Quantity, 1);
                model.Remark = goods.Goods.GoodsGroup.Remark;
                model.GoodsId = goods.Goods.Id;
                // InventoryId holds the stock row's own Id next to the goods Id, so a client can
                // tell apart rows for the same goods.
                model.InventoryId = goods.Id;
                // Produced and expiry dates are sent as yyyy-MM-dd text through DateValue.
                model.ProducedDate = goods.ProducedDate.DateValue("yyyy-MM-dd");
                model.ExpiredDate = goods.ExpiredDate.DateValue("yyyy-MM-dd");
                goodsModels.Add(model);

            }

            return Json(goodsModels, JsonRequestBehavior.AllowGet);
        }
    }
}
