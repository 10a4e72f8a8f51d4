/*
 * Reads, pages, creates and updates material categories. The paged list filters on the creation
 * time and on an optional text match, orders by Code and pages with Page from Materials, which
 * also returns the total count. Create and Update first run CheckUnique against both Code and
 * Name. Update changes only Code, Name and Updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public interface ICategoryService
    {
        IList<CategoryDTO> GetCategories();
        IList<CategoryDTO> GetCategories(string criteria, DateTime from, DateTime to, int offset, int limit, out int count);
        CategoryDTO Get(Guid id);
        void Create(CategoryDTO dto);
        bool Update(CategoryDTO dto);
    }

    public class CategoryService : ServiceBase, ICategoryService
    {
        public CategoryService(Guid userId) : base(userId) { }

        public IList<CategoryDTO> GetCategories()
        {
            using (var db = NewContext())
                return db.Categories.OrderBy(c => c.Name).ToList().Select(c => c.ToDto()).ToList();
        }

        /// <summary>One page of the categories created from..to whose code or name holds criteria.</summary>
        public IList<CategoryDTO> GetCategories(string criteria, DateTime from, DateTime to, int offset, int limit, out int count)
        {
            using (var db = NewContext())
            {
                // Both ends of the date range are inclusive.
                var query = db.Categories.Where(c => c.Created >= from && c.Created <= to);
                // A blank or whitespace criteria adds no text filter.
                if (!string.IsNullOrWhiteSpace(criteria)) query = query.Where(c => c.Code.Contains(criteria) || c.Name.Contains(criteria));
                // Page counts every matching row before it skips. offset is a page index, so
                // offset 2 with limit 10 skips 20 rows, and a limit of zero or less means 20.
                return query.OrderBy(c => c.Code).Page(offset, limit, out count).Select(c => c.ToDto()).ToList();
            }
        }

        public CategoryDTO Get(Guid id)
        {
            // Find returns null for an unknown id, ToDto turns null into null, and the ?? then
            // throws.
            using (var db = NewContext())
                return db.Categories.Find(id).ToDto() ?? throw new CategoryNotFoundException(id.ToString());
        }

        /// <summary>Throws CategoryNotFoundException (what the category pages catch) when another category
        /// has the code or the name.</summary>
        public void Create(CategoryDTO dto)
        {
            using (var db = NewContext())
            {
                CheckUnique(db, dto);
                // The new id and CreatorId, the current user, are set first and left out of Fill,
                // so the DTO cannot override them.
                db.Categories.Add(new Category { Id = Guid.NewGuid(), CreatorId = UserId }.Fill(dto, "Id", "CreatorId"));
                db.SaveChanges();
            }
        }

        public bool Update(CategoryDTO dto)
        {
            using (var db = NewContext())
            {
                // Existence is checked before uniqueness, so an unknown id returns false rather
                // than throwing.
                var category = db.Categories.Find(dto.Id);
                if (category == null) return false;
                CheckUnique(db, dto);
                category.Code = dto.Code;
                category.Name = dto.Name;
                category.Updated = DateTime.Now;
                db.SaveChanges();
                return true;
            }
        }

        private static void CheckUnique(Database.PowerContext db, CategoryDTO dto)
        {
            // Leaving out the row with the DTO's own Id lets an update keep its current code and
            // name. A clash on either field alone is enough to throw.
            if (db.Categories.Any(c => c.Id != dto.Id && (c.Code == dto.Code || c.Name == dto.Name)))
                throw new CategoryNotFoundException("分类编码或名字已存在: " + dto.Code + " " + dto.Name);
        }
    }
}
