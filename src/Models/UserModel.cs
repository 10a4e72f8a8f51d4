/*
 * Carries one user's identity, login, department and title fields, with display labels for the
 * Admin forms.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Models
{
    /// <summary>The signed-in user (kept in the auth cookie) and the user edited in Admin.</summary>
    public class UserModel
    {
        /// <summary>The user's Guid as text.</summary>
        public string Id { get; set; }
        /// <summary>
        /// Id and UserId both hold the identity, one as text and one as a Guid, and nothing here
        /// keeps them equal.
        /// </summary>
        public Guid UserId { get; set; }
        [Display(Name = "姓名")]
        public string Name { get; set; }
        [Display(Name = "用户名")]
        public string UserName { get; set; }
        [Display(Name = "邮箱")]
        public string Email { get; set; }
        /// <summary>
        /// DataType.Password makes the MVC editor render a password input.
        /// </summary>
        [Display(Name = "密码"), DataType(DataType.Password)]
        public string Password { get; set; }
        [Display(Name = "启用")]
        public bool IsActived { get; set; }
        /// <summary>
        /// IsActived and IsForbidden are separate flags, and nothing here stops both from being
        /// true.
        /// </summary>
        [Display(Name = "禁用")]
        public bool IsForbidden { get; set; }
        public string DeptId { get; set; }
        [Display(Name = "部门")]
        public string DeptName { get; set; }
        public string DeptCode { get; set; }
        public string TopDeptCode { get; set; }
        public string TitleId { get; set; }
        [Display(Name = "职称")]
        public string TitleName { get; set; }
    }
}
