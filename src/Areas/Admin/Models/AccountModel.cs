/*
 * Plain Admin form models with no Required or Compare attributes, so neither class checks for
 * empty fields or that NewPassword equals ConfirmPassword.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Admin.Models
{
    /// <summary>Password change form.</summary>
    public class AccountModel
    {
        /// <summary>
        /// DataType.Password makes the MVC editor templates render these three fields as masked
        /// inputs, and the Display names are their labels.
        /// </summary>
        [Display(Name = "原密码"), DataType(DataType.Password)]
        public string OldPassword { get; set; }
        [Display(Name = "新密码"), DataType(DataType.Password)]
        public string NewPassword { get; set; }
        [Display(Name = "确认新密码"), DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }
    }

    /// <summary>A power, with Selected telling whether the role/user being edited has it.</summary>
    public class PowerModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public bool Selected { get; set; }
    }
}
