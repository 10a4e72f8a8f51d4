/*
 * Entities for accounts and access. A User holds many Roles and many Depts, and each Role holds
 * many Powers. A Menu may hang on one Power and one parent Menu, so whether a user reaches a menu
 * is decided from user through roles to powers. Dept and Menu form trees through their nullable
 * ParentId. Setting, Configuration and SysOptionLog stand alone with no navigation properties.
 * PowerContext maps the many-to-many pairs to join tables and the optional links to foreign keys.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    public class User
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        /// <summary>SHA1 of the password (EncryptSha1).</summary>
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool IsActived { get; set; }
        /// <summary>Removed users stay in the table (other rows may name them) but are never listed.</summary>
        public bool IsDeleted { get; set; }
        public DateTime Created { get; set; }
        public Guid? TitleId { get; set; }
        public virtual Title Title { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new User can take roles before it is saved; stored through
        /// the UserRoles join table, whose other side is Role.Users.
        /// </summary>
        public virtual ICollection<Role> Roles { get; set; } = new List<Role>();
        public virtual ICollection<Dept> Depts { get; set; } = new List<Dept>();
    }

    public class Role
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Filled through the RolePowers join table; Power.Roles is the same link seen from the
        /// other side.
        /// </summary>
        public virtual ICollection<Power> Powers { get; set; } = new List<Power>();
        public virtual ICollection<User> Users { get; set; } = new List<User>();
    }

    public class Power
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public virtual ICollection<Role> Roles { get; set; } = new List<Role>();
    }

    public class Menu
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public string NavigateUrl { get; set; }
        public string Area { get; set; }
        public int SortIndex { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Null for a top-level menu; the Parent link has no inverse collection, so a menu's
        /// children are found by querying on ParentId.
        /// </summary>
        public Guid? ParentId { get; set; }
        public virtual Menu Parent { get; set; }
        public Guid? PowerId { get; set; }
        public virtual Power Power { get; set; }
    }

    public class Dept
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
        public DeptTypeEnum DeptType { get; set; }
        public string Code { get; set; }
        public Guid? ParentId { get; set; }
        public virtual Dept Parent { get; set; }
        public virtual ICollection<User> Users { get; set; } = new List<User>();
    }

    public class Title
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Setting
    {
        /// <summary>
        /// An int key, unlike the Guid keys elsewhere, so it falls outside the rule in
        /// OnModelCreating that turns off database generation for Guid Id properties.
        /// </summary>
        public int Id { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public SettingTypeEnum Type { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class Configuration
    {
        public int Id { get; set; }
        public string Group { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        public int Order { get; set; }
    }

    public class SysOptionLog
    {
        public Guid Id { get; set; }
        public SysOptionLogTypeEnum LogType { get; set; }
        public string LogContent { get; set; }
        public Guid? CreatorUserId { get; set; }
        public string OperatorAccount { get; set; }
        public DateTime LogTime { get; set; }
    }
}
