/*
 * Manages roles and their many-to-many links to powers and users through the Entity Framework
 * context that NewContext gives. Each method opens its own short-lived context, loads the role
 * with only the navigation collections it needs, changes it and saves once, so no state is kept
 * between calls. Writes report a missing role by returning false, while DeleteRole throws
 * NotEmptyException for a role still in use.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.User;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.UserMgm
{
    public interface IRoleService
    {
        IList<RoleDTO> GetAllRoles();
        RoleDTO GetRole(Guid id);
        RoleDTO AddRole(RoleDTO role);
        bool EditRole(RoleDTO role);
        bool DeleteRole(Guid id);
        bool BindingRolePower(Guid roleId, List<Guid> powerIds, bool binding);
        bool BindingRoleUsers(Guid roleId, List<Guid> userIds, bool binding);
    }

    public class RoleService : ServiceBase, IRoleService
    {
        public RoleService(Guid userId) : base(userId) { }

        public IList<RoleDTO> GetAllRoles()
        {
            // The list is materialized before Select so ToDto runs in memory on entities whose
            // Powers and Users were eagerly loaded; LINQ to Entities cannot translate that call
            // into SQL.
            using (var db = NewContext())
                return db.Roles.Include(r => r.Powers).Include(r => r.Users).OrderBy(r => r.Name).ToList()
                    .Select(r => r.ToDto()).ToList();
        }

        public RoleDTO GetRole(Guid id)
        {
            using (var db = NewContext())
                return db.Roles.Include(r => r.Powers).Include(r => r.Users).FirstOrDefault(r => r.Id == id).ToDto();
        }

        public RoleDTO AddRole(RoleDTO dto)
        {
            using (var db = NewContext())
            {
                // A fresh id is always generated, so any Id on the incoming DTO is ignored; only
                // Name is copied, and powers and users are bound afterwards with the Binding
                // methods.
                var role = new Role { Id = Guid.NewGuid(), Name = dto.Name };
                db.Roles.Add(role);
                db.SaveChanges();
                return role.ToDto();
            }
        }

        public bool EditRole(RoleDTO dto)
        {
            using (var db = NewContext())
            {
                var role = db.Roles.FirstOrDefault(r => r.Id == dto.Id);
                if (role == null) return false;
                role.Name = dto.Name;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Only a role without powers and users can be deleted (NotEmptyException otherwise).</summary>
        public bool DeleteRole(Guid id)
        {
            using (var db = NewContext())
            {
                var role = db.Roles.Include(r => r.Powers).Include(r => r.Users).FirstOrDefault(r => r.Id == id);
                if (role == null) return false;
                // Any power blocks deletion, but only users not marked IsDeleted count, so a role
                // whose only members are removed accounts can still be deleted.
                if (role.Powers.Any() || role.Users.Any(u => !u.IsDeleted)) throw new NotEmptyException("role");
                // Those removed accounts are still linked, so the collection is cleared to drop
                // their join rows before the role row goes.
                role.Users.Clear();
                db.Roles.Remove(role);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Grants (binding) or takes away the powers from the role.</summary>
        public bool BindingRolePower(Guid roleId, List<Guid> powerIds, bool binding)
        {
            using (var db = NewContext())
            {
                var role = db.Roles.Include(r => r.Powers).FirstOrDefault(r => r.Id == roleId);
                if (role == null || powerIds == null) return false;
                // Ids with no matching power are skipped and the method still returns true.
                // Example: the role holds A, powerIds is {A, B, X} and binding is true; X matches
                // nothing, A is already held, so only B is added.
                var powers = db.Powers.Where(p => powerIds.Contains(p.Id)).ToList();
                foreach (var power in powers)
                {
                    if (binding && !role.Powers.Contains(power)) role.Powers.Add(power);
                    if (!binding) role.Powers.Remove(power);
                }
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Adds (binding) or removes the users to or from the role.</summary>
        public bool BindingRoleUsers(Guid roleId, List<Guid> userIds, bool binding)
        {
            using (var db = NewContext())
            {
                var role = db.Roles.Include(r => r.Users).FirstOrDefault(r => r.Id == roleId);
                if (role == null || userIds == null) return false;
                // Removed users are filtered out, so a removed account can be neither added to nor
                // taken out of a role here.
                var users = db.Users.Where(u => userIds.Contains(u.Id) && !u.IsDeleted).ToList();
                foreach (var user in users)
                {
                    if (binding && !role.Users.Contains(user)) role.Users.Add(user);
                    if (!binding) role.Users.Remove(user);
                }
                db.SaveChanges();
                return true;
            }
        }
    }
}
