/*
 * View models for the user, role, department, title and menu admin pages. SimpleUserModel is the
 * id-and-name form that AdminBaseController produces. DeptUserModel and RoleUserModel each pair a
 * department or role with its members and a second user list. UserUpdateModel carries an id, a
 * list of user ids and a Binding flag.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Admin.Models
{
    public class SimpleUserModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// MenuModel forms a tree. Children starts as an empty list, so items can be added without a
    /// null check, while Parent links back up and stays null unless set.
    /// </summary>
    public class MenuModel
    {
        public string Name { get; set; }

        public string ImageUrl { get; set; }

        public string NavigateUrl { get; set; }

        public string Area { get; set; }

        public int SortIndex { get; set; }

        public MenuModel Parent { get; set; }

        public Guid PowerId { get; set; }

        public bool Enabled { get; set; }

        public bool Selected { get; set; }

        public List<MenuModel> Children { get; set; } = new List<MenuModel>();
    }

    public class RoleMenusModel
    {
        public RoleModel Role { get; set; }

        public IList<MenuModel> Menus { get; set; }
    }

    public class RoleModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool CanBeDelete { get; set; }
    }

    public class RolePowersModel
    {
        public RoleModel Role { get; set; }

        public IList<PowerModel> Powers { get; set; }
    }

    public class DeptUserModel
    {
        public DeptModel Dept { get; set; }

        /// <summary>
        /// Both lists use SimpleUserModel, the shape that GetSimpleUsersModel and GetUserNotInDic
        /// return.
        /// </summary>
        public List<SimpleUserModel> UsersInDept { get; set; }

        public List<SimpleUserModel> Users { get; set; }
    }

    public class RoleUserModel
    {
        public RoleModel Role { get; set; }

        public List<SimpleUserModel> UsersInRole { get; set; }

        public List<SimpleUserModel> Users { get; set; }
    }

    public class TitleModel
    {
        public string Id { get; set; }

        /// <summary>
        /// Display attributes give the labels, in Chinese, that views render for these properties.
        /// </summary>
        [Display(Name= "职位")]
        public string Name { get; set; }

        public bool IsMain { get; set; }

        [Display(Name = "描述")]
        public string Description { get; set; }
    }

    public class DeptModel
    {
        /// <summary>
        /// Id and ParentId are strings here, unlike the Guid ids in the role and user models.
        /// </summary>
        public string Id { get; set; }

        [Display(Name = "部门名称")]
        public string Name { get; set; }

        [Display(Name = "部门描述")]
        public string Description { get; set; }

        public string ParentName { get; set; }

        [Display(Name = "上级部门")]
        public string ParentId { get; set; }

        [Display(Name = "排序")]
        public int SortIndex { get; set; }

        [Display(Name = "部门类别")]
        public DeptTypeEnum DeptType { get; set; }

        [Display(Name = "部门代码")]
        public string Code { get; set; }

        public bool CanBeDelete { get; set; }
    }

    public class UserQueryModel
    {
        public string Name { get; set; }
    }

    public class UserUpdateModel
    {
        public Guid Id { get; set; }

        public List<Guid> Users { get; set; }

        public bool Binding { get; set; }
    }
}
