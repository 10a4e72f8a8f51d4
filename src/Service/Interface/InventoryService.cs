using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;

namespace CALNELIA.Service.Interface
{
    public partial interface IInventoryService
    {
        IList<InventoryDTO> GetInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName);
        IList<InventoryDTO> GetFormerInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName);
        IList<InventoryDTO> GetInventoryDetailByRepositoryName(string repositoryName);
        IList<InventoryDTO> GetInventoryList(Guid repositoryId, Guid? categoryId = null, bool requireLotNumber = true);
        IList<InventoryDTO> GetInventorySum(Guid repositoryId, Guid? categoryId);
        IList<InventoryDTO> GetMainInventoryDetail(Guid categoryId);
    }

    /// <summary>Stock: one row per goods and batch in a repository, moved by auditing bills.</summary>
    public partial class InventoryService : ServiceBase, IInventoryService
    {
        public InventoryService(Guid userId) : base(userId) { }

        /// <summary>Batches of the goods (by its kind's name) still in stock in the repository, oldest first (first in, first out).</summary>
        public IList<InventoryDTO> GetInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName) =>
            Query(d => d.Goods.GoodsGroup.Name == goodsName && d.Repository.Name == repositoryName && d.Quantity > 0);

        /// <summary>Every batch of the goods the repository ever held, used up or not.</summary>
        public IList<InventoryDTO> GetFormerInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName) =>
            Query(d => d.Goods.GoodsGroup.Name == goodsName && d.Repository.Name == repositoryName);

        /// <summary>Batches in stock in the repository.</summary>
        public IList<InventoryDTO> GetInventoryDetailByRepositoryName(string repositoryName) =>
            Query(d => d.Repository.Name == repositoryName && d.Quantity > 0);

        /// <summary>Stock of the repository (of the category when given): a row per batch under lot-number
        /// management, else a row per goods and price.</summary>
        public IList<InventoryDTO> GetInventoryList(Guid repositoryId, Guid? categoryId = null, bool requireLotNumber = true)
        {
            var rows = Query(InRepository(repositoryId, categoryId));
            if (requireLotNumber) return rows;
            return rows.GroupBy(r => new { r.GoodsId, r.Price }).Select(g => Sum(g, g.First().Price)).ToList();
        }

        /// <summary>Stock of the repository (of the category when given), a row per goods.</summary>
        public IList<InventoryDTO> GetInventorySum(Guid repositoryId, Guid? categoryId) =>
            Query(InRepository(repositoryId, categoryId)).GroupBy(r => r.GoodsId).Select(g => Sum(g, 0)).ToList();

        /// <summary>Batches of the category in stock in the main repository.</summary>
        public IList<InventoryDTO> GetMainInventoryDetail(Guid categoryId) =>
            Query(d => d.Repository.IsMain && d.Goods.GoodsGroup.CategoryId == categoryId && d.Quantity > 0);

        private static Expression<Func<InventoryDetail, bool>> InRepository(Guid repositoryId, Guid? categoryId)
        {
            if (categoryId.HasValue)
                return d => d.RepositoryId == repositoryId && d.Goods.GoodsGroup.CategoryId == categoryId.Value && d.Quantity > 0;
            return d => d.RepositoryId == repositoryId && d.Quantity > 0;
        }

        private static InventoryDTO Sum(IEnumerable<InventoryDTO> rows, float price)
        {
            var first = rows.First();
            return new InventoryDTO
            {
                Id = first.Id, GoodsId = first.GoodsId, Goods = first.Goods, RepositoryId = first.RepositoryId,
                RepositoryName = first.RepositoryName, Unit = first.Unit, Price = price, Quantity = rows.Sum(r => r.Quantity),
                Update = rows.Max(r => r.Update)
            };
        }

        private IList<InventoryDTO> Query(Expression<Func<InventoryDetail, bool>> filter)
        {
            using (var db = NewContext())
            {
                return db.InventoryDetails.Include(d => d.Goods.GoodsGroup.Category).Include(d => d.Goods.Producer).Include(d => d.Repository)
                    .Where(filter).OrderBy(d => d.Created).ToList().Select(d => d.ToDto()).ToList();
            }
        }
    }
}
