/*
 * Carries users, accounts, titles, departments, powers, roles, menus and award rules between pages
 * and services. Collections start as empty lists, so a new UserDTO, RoleDTO or MenuDTO has no null
 * collection unless one is assigned.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.User
{
    public class UserDTO
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool IsActived { get; set; }
        public TitleDTO Title { get; set; }
        public IList<DeptDTO> Depts { get; set; } = new List<DeptDTO>();
        /// <summary>Code of the user's last department (empty when none).</summary>
        public string DeptCode { get; set; }
        public string DeptName { get; set; }
        /// <summary>Code of the top department above the user's last one (empty when none).</summary>
        public string TopDeptCode { get; set; }
    }

    public class AccountDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Carries both passwords of a password change; DbInitializer stores the admin's password
        /// as the result of EncryptSha1.
        /// </summary>
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class TitleDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class DeptDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
        public DeptTypeEnum DeptType { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Parent links a department to the one above it, so following Parent leads up to the top
        /// department whose code TopDeptCode holds.
        /// </summary>
        public DeptDTO Parent { get; set; }
    }

    public class PowerDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// In seeded powers, the system ones get a title and the system group, and the business
        /// ones get their own name as Title and the business group.
        /// </summary>
        public string Title { get; set; }
        public string Group { get; set; }
    }

    public class RoleDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ICollection<PowerDTO> Powers { get; set; } = new List<PowerDTO>();
        public ICollection<UserDTO> Users { get; set; } = new List<UserDTO>();
    }

    public class MenuDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Seeded pages link to /Area/Controller/Index, for example /Regist/Registration/Index;
        /// area headers have an empty NavigateUrl, and their pages point to them as Parent.
        /// </summary>
        public string NavigateUrl { get; set; }
        public string Area { get; set; }
        public int SortIndex { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Null for pages every user may open, such as the report and message pages.
        /// </summary>
        public PowerDTO ViewPower { get; set; }
        public IList<MenuDTO> Children { get; set; } = new List<MenuDTO>();
    }

    /// <summary>An award rule: archives created in ArchiveCreatedYears get, in their AwardYears-th year at their AwardTimes-th
    /// plasma of the year, AwardFee and VindicateFee a 500 ml.</summary>
    public class AwardVindicateDTO
    {
        public Guid Id { get; set; }
        public int ArchiveCreatedYears { get; set; }
        public int AwardYears { get; set; }
        public int AwardTimes { get; set; }
        public decimal AwardFee { get; set; }
        public decimal VindicateFee { get; set; }
        public bool Status { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
    }
}
