/*
 * Gives every service the id of the user it acts for, plus a PowerContext factory that stamps that
 * id as OperatorId; each method creates and disposes its own context. Mapper turns entities into
 * DTOs and passes null through. Copier copies properties with the same name and type by
 * reflection; ReportDataService uses it for report conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.User;

namespace CALNELIA.Service
{
    /// <summary>Services keep the id of the user they act for; each call opens its own PowerContext.</summary>
    public abstract class ServiceBase
    {
        protected Guid UserId { get; }

        protected ServiceBase(Guid userId)
        {
            UserId = userId;
        }

        protected PowerContext NewContext()
        {
            return new PowerContext { OperatorId = UserId };
        }
    }

    internal static class Mapper
    {
        public static TitleDTO ToDto(this Title e) =>
            e == null ? null : new TitleDTO { Id = e.Id, Name = e.Name, Description = e.Description };

        /// <summary>
        /// withParent is false when mapping the parent itself, so only one level of parent is
        /// included: a dept's DTO has its parent, but that parent's Parent is null.
        /// </summary>
        public static DeptDTO ToDto(this Dept e, bool withParent = true) =>
            e == null ? null : new DeptDTO
            {
                Id = e.Id, Name = e.Name, Description = e.Description, SortIndex = e.SortIndex,
                DeptType = e.DeptType, Code = e.Code, Parent = withParent ? e.Parent.ToDto(false) : null
            };

        public static PowerDTO ToDto(this Power e) =>
            e == null ? null : new PowerDTO { Id = e.Id, Name = e.Name, Title = e.Title, Group = e.Group };

        public static UserDTO ToDto(this User e)
        {
            if (e == null) return null;
            // The last dept in e.Depts supplies DeptCode and DeptName, and TopDeptCode comes from
            // the root above that same dept. For example, depts [A, B], with B under C and C under
            // D, give B's code and D's code. A user with no depts gets empty strings.
            var depts = e.Depts.Select(d => d.ToDto()).ToList();
            return new UserDTO
            {
                Id = e.Id, UserName = e.UserName, Name = e.Name, Email = e.Email, IsActived = e.IsActived,
                Title = e.Title.ToDto(), Depts = depts,
                DeptCode = depts.LastOrDefault()?.Code ?? string.Empty,
                DeptName = depts.LastOrDefault()?.Name ?? string.Empty,
                TopDeptCode = Top(e.Depts.LastOrDefault())?.Code ?? string.Empty
            };
        }

        private static Dept Top(Dept d)
        {
            while (d?.Parent != null) d = d.Parent;
            return d;
        }

        public static RoleDTO ToDto(this Role e) =>
            e == null ? null : new RoleDTO
            {
                Id = e.Id, Name = e.Name,
                Powers = e.Powers.Select(p => p.ToDto()).ToList(),
                Users = e.Users.Where(u => !u.IsDeleted).Select(u => u.ToDto()).ToList()
            };
    }

    internal static class Copier
    {
        /// <summary>Sets target's properties from source's of the same name and type, but for those named in except;
        /// null when source is null.</summary>
        public static T CopyTo<T>(this object source, T target, params string[] except) where T : class
        {
            if (source == null) return null;
            foreach (var from in source.GetType().GetProperties())
            {
                // Looked up on T, the declared type, not on target's runtime type. Properties must
                // match by name and exact type, so an int is not copied into a long or an int?.
                var to = typeof(T).GetProperty(from.Name);
                if (to != null && to.CanWrite && to.PropertyType == from.PropertyType && !except.Contains(from.Name))
                    to.SetValue(target, from.GetValue(source));
            }
            return target;
        }
    }
}
