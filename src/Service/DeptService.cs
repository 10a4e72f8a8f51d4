/*
 * Keeps the department tree and the list of job titles: it reads, adds, updates and deletes both,
 * and puts users into or takes them out of a department. Every method opens its own context
 * through NewContext, works on it and disposes it, so nothing is kept between calls. A
 * department's place in the tree is its ParentId, and the descendants of a department are worked
 * out in memory from the full list. A department can be deleted only when it has no active users
 * and no sub-departments, and a title only when no active user holds it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.User;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public interface IDeptService
    {
        IList<DeptDTO> GetAllDepts();
        IList<DeptDTO> GetAllDeptsWithoutChildren(Guid id);
        DeptDTO GetDept(Guid id);
        DeptDTO AddDept(DeptDTO dept);
        bool UpdateDept(DeptDTO dept);
        bool DeleteDept(Guid id);
        bool BindingDeptUsers(Guid deptId, List<Guid> userIds, bool binding);
    }

    public class DeptService : ServiceBase, IDeptService
    {
        public DeptService(Guid userId) : base(userId) { }

        public IList<DeptDTO> GetAllDepts()
        {
            // Include loads each parent in the same query, and ToList runs that query before the
            // in-memory ToDto mapping. Sorted by SortIndex, then by Name.
            using (var db = NewContext())
                return db.Depts.Include(d => d.Parent).OrderBy(d => d.SortIndex).ThenBy(d => d.Name).ToList()
                    .Select(d => d.ToDto()).ToList();
        }

        /// <summary>All departments except the given one and its descendants (the choices for its parent).</summary>
        public IList<DeptDTO> GetAllDeptsWithoutChildren(Guid id)
        {
            // The exclusion is computed on the DTO list in memory, with no further database
            // queries.
            var all = GetAllDepts();
            var excluded = new HashSet<Guid> { id };
            // Each pass excludes departments whose parent is already excluded. The loop stops
            // after a pass that adds nothing, so it ends even if the tree has a cycle. Example,
            // with the list ordered A, C, B, where B's parent is A and C's parent is B: pass 1
            // adds B, pass 2 adds C, and pass 3 adds nothing.
            bool added;
            do
            {
                added = false;
                // Where is evaluated lazily, so an id added earlier in the same pass already
                // counts for the later items of that pass.
                foreach (var d in all.Where(d => d.Parent != null && excluded.Contains(d.Parent.Id) && !excluded.Contains(d.Id)))
                    added |= excluded.Add(d.Id);
            } while (added);
            return all.Where(d => !excluded.Contains(d.Id)).ToList();
        }

        public DeptDTO GetDept(Guid id)
        {
            using (var db = NewContext())
            {
                // A missing department throws ArgumentException rather than returning null.
                var dept = db.Depts.Include(d => d.Parent).FirstOrDefault(d => d.Id == id);
                if (dept == null) throw new ArgumentException("Dept not found: " + id);
                return dept.ToDto();
            }
        }

        public DeptDTO AddDept(DeptDTO dto)
        {
            using (var db = NewContext())
            {
                // The Guid is new and Copy never sets Id, so the id in the DTO is ignored.
                var dept = new Dept { Id = Guid.NewGuid() };
                Copy(dto, dept);
                db.Depts.Add(dept);
                db.SaveChanges();
                return dept.ToDto(false);
            }
        }

        public bool UpdateDept(DeptDTO dto)
        {
            using (var db = NewContext())
            {
                var dept = db.Depts.FirstOrDefault(d => d.Id == dto.Id);
                // Returns false, without saving, when the department does not exist or the DTO
                // names the department as its own parent.
                if (dept == null || dto.Parent?.Id == dto.Id) return false;
                Copy(dto, dept);
                db.SaveChanges();
                return true;
            }
        }

        private static void Copy(DeptDTO dto, Dept dept)
        {
            dept.Name = dto.Name;
            dept.Description = dto.Description;
            dept.SortIndex = dto.SortIndex;
            dept.DeptType = dto.DeptType;
            dept.Code = dto.Code;
            // A null parent or a Guid.Empty parent id both make the department a root, with
            // ParentId null.
            dept.ParentId = dto.Parent == null || dto.Parent.Id == Guid.Empty ? (Guid?)null : dto.Parent.Id;
        }

        /// <summary>Deletes an empty department; NotEmptyException "dept" when it has users, "children" when it has sub-departments.</summary>
        public bool DeleteDept(Guid id)
        {
            using (var db = NewContext())
            {
                var dept = db.Depts.Include(d => d.Users).FirstOrDefault(d => d.Id == id);
                if (dept == null) return false;
                // Users that are soft-deleted do not block the delete; only active users do.
                if (dept.Users.Any(u => !u.IsDeleted)) throw new NotEmptyException("dept");
                // Sub-departments are checked in the database, so any child row blocks the delete.
                if (db.Depts.Any(d => d.ParentId == id)) throw new NotEmptyException("children");
                // After the check above, only soft-deleted users can be left here. Their links are
                // cleared before the department is removed.
                dept.Users.Clear();
                db.Depts.Remove(dept);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Puts the users into (binding) or takes them out of the department.</summary>
        public bool BindingDeptUsers(Guid deptId, List<Guid> userIds, bool binding)
        {
            using (var db = NewContext())
            {
                var dept = db.Depts.Include(d => d.Users).FirstOrDefault(d => d.Id == deptId);
                // A null list returns false. An empty list returns true and changes nothing.
                if (dept == null || userIds == null) return false;
                // Ids that match no user, and users that are soft-deleted, are skipped without
                // error.
                foreach (var user in db.Users.Where(u => userIds.Contains(u.Id) && !u.IsDeleted).ToList())
                {
                    // The Contains check keeps a user who is already a member from being added
                    // twice.
                    if (binding && !dept.Users.Contains(user)) dept.Users.Add(user);
                    // Removing a user who is not a member changes nothing.
                    if (!binding) dept.Users.Remove(user);
                }
                db.SaveChanges();
                return true;
            }
        }
    }

    public interface ITitleService
    {
        IList<TitleDTO> GetAllTitles();
        TitleDTO GetTitle(Guid id);
        TitleDTO AddTitle(TitleDTO title);
        bool UpdateTitle(TitleDTO title);
        bool DeleteTitle(Guid id);
    }

    public class TitleService : ServiceBase, ITitleService
    {
        public TitleService(Guid userId) : base(userId) { }

        public IList<TitleDTO> GetAllTitles()
        {
            using (var db = NewContext())
                return db.Titles.OrderBy(t => t.Name).ToList().Select(t => t.ToDto()).ToList();
        }

        public TitleDTO GetTitle(Guid id)
        {
            using (var db = NewContext())
            {
                var title = db.Titles.FirstOrDefault(t => t.Id == id);
                // A missing title throws ArgumentException rather than returning null.
                if (title == null) throw new ArgumentException("Title not found: " + id);
                return title.ToDto();
            }
        }

        public TitleDTO AddTitle(TitleDTO dto)
        {
            using (var db = NewContext())
            {
                // Only Name and Description are taken from the DTO, and the id is always new.
                var title = new Title { Id = Guid.NewGuid(), Name = dto.Name, Description = dto.Description };
                db.Titles.Add(title);
                db.SaveChanges();
                return title.ToDto();
            }
        }

        public bool UpdateTitle(TitleDTO dto)
        {
            using (var db = NewContext())
            {
                var title = db.Titles.FirstOrDefault(t => t.Id == dto.Id);
                if (title == null) return false;
                title.Name = dto.Name;
                title.Description = dto.Description;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>TitleBeenUsedException when a user still holds the title.</summary>
        public bool DeleteTitle(Guid id)
        {
            using (var db = NewContext())
            {
                var title = db.Titles.FirstOrDefault(t => t.Id == id);
                if (title == null) return false;
                // Only active users block the delete.
                if (db.Users.Any(u => u.TitleId == id && !u.IsDeleted)) throw new TitleBeenUsedException();
                // Soft-deleted holders lose the title, so no user row still refers to it when it
                // is removed.
                foreach (var user in db.Users.Where(u => u.TitleId == id).ToList()) user.TitleId = null;
                db.Titles.Remove(title);
                db.SaveChanges();
                return true;
            }
        }
    }
}
