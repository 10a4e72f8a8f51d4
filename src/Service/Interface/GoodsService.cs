/*
 * Manages goods kinds and the goods under each kind, one Goods row per producer. Kinds are listed
 * page by page, read together with their goods, created, and updated. Creating or updating a kind
 * first checks that its code and name are unique, then adds Goods rows through AddGoods for
 * producers the kind does not have yet. Existing goods are only renamed to follow the kind, never
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public partial interface IGoodsService
    {
        IList<GoodsGroupDTO> GetGoodsGroupList(string criteria, DateTime from, DateTime to, int offset, int limit, out int count);
        GoodsGroupDTO GetGoodsGroup(Guid id);
        void Create(GoodsGroupDTO dto);
        bool Update(GoodsGroupDTO dto);
        IList<GoodsDTO> GetGoodsList(Guid categoryId);
    }

    /// <summary>Goods kinds (GoodsGroup) and their goods, one per producer.</summary>
    public partial class GoodsService : ServiceBase, IGoodsService
    {
        public GoodsService(Guid userId) : base(userId) { }

        /// <summary>One page of the goods kinds created from..to whose code, name or pinyin holds criteria.</summary>
        public IList<GoodsGroupDTO> GetGoodsGroupList(string criteria, DateTime from, DateTime to, int offset, int limit, out int count)
        {
            using (var db = NewContext())
            {
                // Category is included so ToDto can fill it. Both ends of the date range are
                // inclusive.
                var query = db.GoodsGroups.Include(g => g.Category).Where(g => g.Created >= from && g.Created <= to);
                if (!string.IsNullOrWhiteSpace(criteria))
                    query = query.Where(g => g.Code.Contains(criteria) || g.Name.Contains(criteria) || g.PinYin.Contains(criteria));
                // offset is a page index, a limit of zero or less means 20, and count holds all
                // matching rows.
                return query.OrderBy(g => g.Code).Page(offset, limit, out count).Select(g => g.ToDto()).ToList();
            }
        }

        /// <summary>The goods kind with its category and its goods (with their producers).</summary>
        public GoodsGroupDTO GetGoodsGroup(Guid id)
        {
            using (var db = NewContext())
            {
                // A missing kind throws rather than returning null.
                var group = db.GoodsGroups.Include(g => g.Category).FirstOrDefault(g => g.Id == id)
                            ?? throw new GoodsGroupNotFoundException(id.ToString());
                var dto = group.ToDto();
                // Each GoodsDTO points back to the same kind DTO. Fill copies only properties with
                // the same name and type, so the entity's GoodsGroup and Producer never overwrite
                // the DTOs set here.
                dto.Goodses = db.Goods.Include(g => g.Producer).Where(g => g.GoodsGroupId == id).OrderBy(g => g.Created).ToList()
                    .Select(g => new GoodsDTO { GoodsGroup = dto, Producer = g.Producer.ToDto() }.Fill(g)).ToList();
                return dto;
            }
        }

        /// <summary>Throws GoodsGroupFoundException when another goods kind has the code or the name.</summary>
        public void Create(GoodsGroupDTO dto)
        {
            using (var db = NewContext())
            {
                CheckUnique(db, dto);
                // Fill leaves out Id, so the new Guid stays. DbSet.Add returns the tracked entity,
                // which AddGoods then extends.
                var group = db.GoodsGroups.Add(new GoodsGroup { Id = Guid.NewGuid() }.Fill(dto, "Id"));
                AddGoods(group, dto.Goodses);
                db.SaveChanges();
            }
        }

        /// <summary>Updates the goods kind and adds goods for the producers it does not have yet (goods are
        /// never removed: stock and bills refer to them).</summary>
        public bool Update(GoodsGroupDTO dto)
        {
            using (var db = NewContext())
            {
                var group = db.GoodsGroups.Include(g => g.Goodses).FirstOrDefault(g => g.Id == dto.Id);
                if (group == null) return false;
                CheckUnique(db, dto);
                // Id, Creator and Created are left out of Fill, so they keep their stored values.
                group.Fill(dto, "Id", "Creator", "Created").Updated = DateTime.Now;
                // Goods take their name from the kind, so a renamed kind renames all its goods.
                foreach (var goods in group.Goodses) goods.Name = group.Name;
                // Producers the kind already has are skipped, and goods for producers missing from
                // the DTO are kept.
                AddGoods(group, dto.Goodses);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>The goods of every kind in the category.</summary>
        public IList<GoodsDTO> GetGoodsList(Guid categoryId)
        {
            // Goods are filtered by their kind's category and ordered by the kind's code.
            using (var db = NewContext())
                return db.Goods.Include(g => g.GoodsGroup.Category).Include(g => g.Producer)
                    .Where(g => g.GoodsGroup.CategoryId == categoryId).OrderBy(g => g.GoodsGroup.Code).ToList()
                    .Select(g => g.ToDto()).ToList();
        }

        private static void CheckUnique(Database.PowerContext db, GoodsGroupDTO dto)
        {
            // Leaving out the row with the DTO's own Id lets an update keep its own code and name.
            if (db.GoodsGroups.Any(g => g.Id != dto.Id && (g.Code == dto.Code || g.Name == dto.Name)))
                throw new GoodsGroupFoundException(dto.Code + " " + dto.Name);
        }

        private static void AddGoods(GoodsGroup group, IEnumerable<GoodsDTO> goodses)
        {
            // A null list adds nothing. Lines with no producer, or with Guid.Empty, are dropped,
            // along with producers the kind already has, and Distinct removes repeats. Example:
            // DTO producers P1, P1, none and P2, when the kind already has P2, add one Goods row
            // for P1.
            var producers = (goodses ?? new GoodsDTO[0]).Select(g => g.Producer?.Id ?? Guid.Empty)
                .Where(p => p != Guid.Empty && group.Goodses.All(g => g.ProducerId != p)).Distinct();
            // A new Goods copies the kind's name and creator and is stamped with the current time.
            foreach (var producer in producers)
                group.Goodses.Add(new Goods
                {
                    Id = Guid.NewGuid(), Name = group.Name, GoodsGroupId = group.Id, ProducerId = producer,
                    Creator = group.Creator, Created = DateTime.Now
                });
        }
    }
}
