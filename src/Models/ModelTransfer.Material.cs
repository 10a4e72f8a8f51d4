/*
 * Converts the material area's records between DTOs and page models: categories, producers,
 * repositories, goods kinds, goods, inventories, stock-in and stock-out orders, and purchase
 * plans. List conversions go through All, which turns a null list into an empty one. String ids on
 * the models are parsed with ToGuid, so unreadable text becomes Guid.Empty. Order and plan
 * conversions build each detail row with Copy and give it its goods through GoodsTransfer, which
 * converts the goods' kind without that kind's own goods list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        /// <summary>
        /// Maps each item with transfer into a new list; a null items sequence gives an empty list,
        /// so All(null, f) returns a list with a count of 0 and never calls f.
        /// </summary>
        private static List<TTo> All<TFrom, TTo>(IEnumerable<TFrom> items, Func<TFrom, TTo> transfer) =>
            (items ?? Enumerable.Empty<TFrom>()).Select(transfer).ToList();

        /// <summary>
        /// Text that cannot be parsed, or null, gives Guid.Empty instead of throwing; for example,
        /// "abc" gives Guid.Empty.
        /// </summary>
        private static Guid ToGuid(string value) => Guid.TryParse(value, out var id) ? id : Guid.Empty;

        public static IList<CategoryModel> CategoriesTransfer(IList<CategoryDTO> dtos) => All(dtos, CategoryTransfer);
        public static CategoryModel CategoryTransfer(CategoryDTO dto) => Copy<CategoryModel>(dto);
        public static CategoryDTO CategoryTransfer(CategoryModel model) => Copy<CategoryDTO>(model);

        public static IList<ProducerModel> ProducersTransfer(IList<ProducerDTO> dtos) => All(dtos, ProducerTransfer);
        public static ProducerModel ProducerTransfer(ProducerDTO dto) => Copy<ProducerModel>(dto);
        public static ProducerDTO ProducerTransfer(ProducerModel model) => Copy<ProducerDTO>(model);

        public static IList<RepositoryModel> RepositoriesTransfer(this IList<RepositoryDTO> dtos) => All(dtos, RepositoryTransfer);
        public static RepositoryModel RepositoryTransfer(this RepositoryDTO dto) => Copy<RepositoryModel>(dto);
        public static RepositoryDTO RepositoryTransfer(this RepositoryModel model) => Copy<RepositoryDTO>(model);

        /// <summary>
        /// The lambda is needed because a method group with the optional goods parameter does not
        /// match Func&lt;GoodsGroupDTO, GoodsGroupModel&gt;; it leaves goods at its default of
        /// true.
        /// </summary>
        public static IList<GoodsGroupModel> GoodsGroupListTransfer(IList<GoodsGroupDTO> dtos) => All(dtos, d => GoodsGroupTransfer(d));

        /// <summary>goods: with the kind's goods (a goods' own kind is transferred without them).</summary>
        public static GoodsGroupModel GoodsGroupTransfer(GoodsGroupDTO dto, bool goods = true)
        {
            var model = Copy<GoodsGroupModel>(dto);
            if (model == null) return null;
            // The DTO's Model becomes the model's Models, and the category id travels as text, to
            // be parsed back by ToGuid in the other direction.
            model.Models = dto.Model;
            model.CategoryId = dto.CategoryId.ToString();
            model.Category = CategoryTransfer(dto.Category);
            model.CategoryName = dto.Category?.Name;
            // GoodsTransfer calls back here with goods false, so a goods' kind does not list its
            // goods again and the mutual calls stop after one level.
            model.Goodses = goods ? GoodsListTransfer(dto.Goodses) : null;
            return model;
        }

        public static GoodsGroupDTO GoodsGroupTransfer(GoodsGroupModel model)
        {
            var dto = Copy<GoodsGroupDTO>(model);
            dto.Model = model.Models;
            dto.CategoryId = ToGuid(model.CategoryId);
            // Each goods goes to the DTO as its id, its name and a producer that holds only the id
            // parsed from ProducerId; an empty or unreadable ProducerId gives Guid.Empty.
            dto.Goodses = All(model.Goodses, g => new GoodsDTO { Id = g.Id, Name = g.Name, Producer = new ProducerDTO { Id = ToGuid(g.ProducerId) } });
            return dto;
        }

        public static IList<GoodsModel> GoodsListTransfer(IList<GoodsDTO> dtos) => All(dtos, GoodsTransfer);

        public static GoodsModel GoodsTransfer(GoodsDTO dto)
        {
            var model = Copy<GoodsModel>(dto);
            if (model == null) return null;
            model.GoodsGroup = GoodsGroupTransfer(dto.GoodsGroup, false);
            // The producer id becomes text; with no producer, both ProducerId and ProducerName
            // stay null.
            model.ProducerId = dto.Producer?.Id.ToString();
            model.ProducerName = dto.Producer?.Name;
            return model;
        }

        /// <summary>
        /// Each row is flattened: the kind name, category name and producer name are read through
        /// null-conditional chains, so any missing link gives a null name instead of an exception.
        /// </summary>
        public static IList<InventoryModel> InventoriesTransfer(IList<InventoryDTO> dtos) => All(dtos, d =>
        {
            var model = Copy<InventoryModel>(d);
            model.GoodsName = d.Goods?.GoodsGroup?.Name;
            model.CategoryName = d.Goods?.GoodsGroup?.Category?.Name;
            model.Producer = d.Goods?.Producer?.Name;
            return model;
        });

        public static IList<RepositoryInModel> RepositoryInsTransfer(IList<RepositoryInDTO> dtos) => All(dtos, RepositoryInTransfer);

        public static RepositoryInModel RepositoryInTransfer(RepositoryInDTO dto)
        {
            var model = Copy<RepositoryInModel>(dto);
            model.Repository = dto.Repository.RepositoryTransfer();
            model.RepositoryInDetails = All(dto.RepositoryInDetails, d => { var line = Copy<RepositoryInDetailModel>(d); line.Goods = GoodsTransfer(d.Goods); return line; });
            return model;
        }

        public static RepositoryInDTO RepositoryInTransfer(RepositoryInModel model)
        {
            var dto = Copy<RepositoryInDTO>(model);
            // On the way back, only the detail rows are built with Copy; this method does not
            // convert their goods.
            dto.RepositoryInDetails = All(model.RepositoryInDetails, Copy<RepositoryInDetailDTO>);
            return dto;
        }

        public static IList<RepositoryOutModel> RepositoryOutsTransfer(this IList<RepositoryOutDTO> dtos) => All(dtos, RepositoryOutTransfer);

        public static RepositoryOutModel RepositoryOutTransfer(this RepositoryOutDTO dto)
        {
            var model = Copy<RepositoryOutModel>(dto);
            model.Repository = dto.Repository.RepositoryTransfer();
            model.RepositoryOutDetails = All(dto.RepositoryOutDetails, d => { var line = Copy<RepositoryOutDetailModel>(d); line.Goods = GoodsTransfer(d.Goods); return line; });
            return model;
        }

        public static RepositoryOutDTO RepositoryOutTransfer(this RepositoryOutModel model)
        {
            var dto = Copy<RepositoryOutDTO>(model);
            dto.RepositoryOutDetails = All(model.RepositoryOutDetails, Copy<RepositoryOutDetailDTO>);
            return dto;
        }

        public static IList<PurchasePlanModel> PurchasePlansTransfer(IList<PurchasePlanDTO> dtos) => All(dtos, PurchasePlanTransfer);

        public static PurchasePlanModel PurchasePlanTransfer(PurchasePlanDTO dto)
        {
            var model = Copy<PurchasePlanModel>(dto);
            model.PurchasePlanDetails = All(dto.PurchasePlanDetails, d => { var line = Copy<PurchasePlanDetailModel>(d); line.Goods = GoodsTransfer(d.Goods); return line; });
            return model;
        }

        public static PurchasePlanDTO PurchasePlanTransfer(PurchasePlanModel model)
        {
            var dto = Copy<PurchasePlanDTO>(model);
            dto.PurchasePlanDetails = All(model.PurchasePlanDetails, Copy<PurchasePlanDetailDTO>);
            return dto;
        }
    }
}
