/*
 * Answers which powers a user holds and which menu entries they may see, reading the
 * user–role–power links through a new PowerContext on each call. GetMenu collects the user's power
 * ids and passes them as a filter to the recursive BuildTree; GetAllMenu calls BuildTree with a
 * filter that lets every entry through. The userId argument is the user looked up, which is
 * separate from the acting UserId that ServiceBase puts on the context.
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
    public interface IPowerService
    {
        IList<PowerDTO> GetUserPowers(Guid userId);
    }

    public class PowerService : ServiceBase, IPowerService
    {
        public PowerService(Guid userId) : base(userId) { }

        /// <summary>The distinct powers of all roles of an enabled user (none for others).</summary>
        public IList<PowerDTO> GetUserPowers(Guid userId)
        {
            using (var db = NewContext())
            {
                // The query is materialized with ToList before ToDto, so the mapping runs in
                // memory outside the LINQ-to-Entities query. An unknown, disabled or deleted user
                // simply yields an empty list.
                return db.Powers.Where(p => p.Roles.Any(r => r.Users.Any(u => u.Id == userId && u.IsActived && !u.IsDeleted)))
                    .OrderBy(p => p.Name).ToList().Select(p => p.ToDto()).ToList();
            }
        }
    }

    public interface IMenuService
    {
        IList<MenuDTO> GetMenu(Guid userId);
        IList<MenuDTO> GetAllMenu();
    }

    public class MenuService : ServiceBase, IMenuService
    {
        public MenuService(Guid userId) : base(userId) { }

        /// <summary>The enabled menu tree reduced to the entries whose power the user holds (entries
        /// without a power are kept; a parent without visible children is dropped).</summary>
        public IList<MenuDTO> GetMenu(Guid userId)
        {
            using (var db = NewContext())
            {
                // Only a missing or deleted user throws. A disabled user gets past this check,
                // holds no powers below, and so sees only the entries that need no power.
                if (!db.Users.Any(u => u.Id == userId && !u.IsDeleted)) throw new UserNotExistException();
                var powerIds = db.Powers.Where(p => p.Roles.Any(r => r.Users.Any(u => u.Id == userId && u.IsActived)))
                    .Select(p => p.Id).ToList();
                var menus = db.Menus.Include(m => m.Power).Where(m => m.Enabled).ToList();
                return BuildTree(menus, null, m => m.PowerId == null || powerIds.Contains(m.PowerId.Value));
            }
        }

        /// <summary>The whole menu tree, each entry with its power.</summary>
        public IList<MenuDTO> GetAllMenu()
        {
            using (var db = NewContext())
                return BuildTree(db.Menus.Include(m => m.Power).ToList(), null, m => true);
        }

        private static IList<MenuDTO> BuildTree(List<Menu> menus, Guid? parentId, Func<Menu, bool> allowed)
        {
            var result = new List<MenuDTO>();
            // Recursion starts at parentId null, the top level. An entry the filter rejects is
            // skipped together with its whole subtree, because its children are reached only
            // through it.
            foreach (var m in menus.Where(m => m.ParentId == parentId && allowed(m)).OrderBy(m => m.SortIndex))
            {
                var children = BuildTree(menus, m.Id, allowed);
                var isParent = menus.Any(c => c.ParentId == m.Id);
                // A parent with no surviving child is dropped only when it has no power of its
                // own. isParent looks at the whole loaded list, so a true leaf is kept. For
                // example, a folder whose two children both need powers the user lacks disappears.
                if (isParent && children.Count == 0 && m.PowerId == null) continue;
                result.Add(new MenuDTO
                {
                    Id = m.Id, Name = m.Name, ImageUrl = m.ImageUrl, NavigateUrl = m.NavigateUrl, Area = m.Area,
                    SortIndex = m.SortIndex, Enabled = m.Enabled, Children = children,
                    ViewPower = m.Power.ToDto() ?? new PowerDTO()
                });
            }
            return result;
        }
    }
}
