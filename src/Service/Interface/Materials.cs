using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    /// <summary>What the material services share: copying between entities and DTOs, paging, moving stock.</summary>
    internal static class Materials
    {
        /// <summary>Copies onto target the properties of source with the same name and type, except the named
        /// ones (Copier.CopyTo); returns target.</summary>
        public static T Fill<T>(this T target, object source, params string[] except) where T : class =>
            source.CopyTo(target, except);

        /// <summary>One page (offset: the page's index) of an ordered query; count is the number of all its rows.</summary>
        public static List<T> Page<T>(this IOrderedQueryable<T> query, int offset, int limit, out int count)
        {
            count = query.Count();
            return query.Skip(Math.Max(offset, 0) * limit).Take(limit > 0 ? limit : 20).ToList();
        }

        public static CategoryDTO ToDto(this Category e) => e == null ? null : new CategoryDTO().Fill(e);
        public static ProducerDTO ToDto(this Producer e) => e == null ? null : new ProducerDTO().Fill(e);
        public static RepositoryDTO ToDto(this Repository e) => e == null ? null : new RepositoryDTO().Fill(e);

        public static GoodsGroupDTO ToDto(this GoodsGroup e) =>
            e == null ? null : new GoodsGroupDTO { Category = e.Category.ToDto() }.Fill(e);

        public static GoodsDTO ToDto(this Goods e) =>
            e == null ? null : new GoodsDTO { GoodsGroup = e.GoodsGroup.ToDto(), Producer = e.Producer.ToDto() }.Fill(e);

        public static InventoryDTO ToDto(this InventoryDetail e) =>
            new InventoryDTO { Goods = e.Goods.ToDto(), RepositoryName = e.Repository?.Name }.Fill(e);

        public static T ToDto<T>(this MaterialBillDetail e) where T : MaterialBillDetailDTO, new() =>
            new T { Goods = e.Goods.ToDto() }.Fill(e);

        /// <summary>The amount of bill lines: price times quantity.</summary>
        public static float Amount(this IEnumerable<MaterialBillDetailDTO> details) => details.Sum(d => d.Price * d.Quantity);

        public static Guid MainRepositoryId(PowerContext db)
        {
            var ids = db.Repositories.Where(r => r.IsMain).Select(r => r.Id).ToList();
            if (ids.Count == 0) throw new NotFoundMainRepositoryException();
            if (ids.Count > 1) throw new MoreThanOneMainRepositoryException();
            return ids[0];
        }

        /// <summary>Adds quantity (less when negative) of a bill line's goods and batch to the stock of the
        /// repository; a new batch takes the line's price, unit and dates. Throws InvenstoryShortageException
        /// when the stock would fall below zero.</summary>
        public static void Move(PowerContext db, Guid repositoryId, MaterialBillDetail line, float quantity)
        {
            var row = db.InventoryDetails.Local.FirstOrDefault(i => i.RepositoryId == repositoryId && i.GoodsId == line.GoodsId && i.Batch == line.Batch)
                      ?? db.InventoryDetails.FirstOrDefault(i => i.RepositoryId == repositoryId && i.GoodsId == line.GoodsId && i.Batch == line.Batch);
            if (row == null)
            {
                row = db.InventoryDetails.Add(new InventoryDetail
                {
                    Id = Guid.NewGuid(), RepositoryId = repositoryId, GoodsId = line.GoodsId, Batch = line.Batch, Price = line.Price,
                    Unit = line.Unit, ProducedDate = line.ProducedDate, ExpiredDate = line.ExpiredDate, Created = DateTime.Now
                });
            }
            var left = (float)Math.Round(row.Quantity + quantity, 4);
            if (left < 0)
                throw new InvenstoryShortageException($"{line.GoodsId} {line.Batch}: {row.Quantity} < {-quantity}");
            row.Quantity = left;
            row.Update = DateTime.Now;
        }
    }
}
