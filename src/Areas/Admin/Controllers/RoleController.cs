/*
 * Serves the admin pages for roles: listing, creating, renaming and deleting roles, and binding
 * powers and users to a role. Each action gets a fresh role service from ServiceManagerFactory
 * with the current UserGuid. The page actions reload all roles every time so the shared Index view
 * can draw the role list. Powers and Users render that same Index view and set ViewBag.View and
 * ViewBag.RoleId to pick the detail panel. Form actions put their outcome in TempData["ErrorMsg"]
 * and redirect to Index, while the two PUT actions return a JSON UpdateResultModel instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

using NLog;

using CALNELIA.DTO;
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Service.UserMgm;
using CALNELIA.Web.Models;
using CALNELIA.Web.Areas.Admin.Models;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    [Authorize]
    public class RoleController : AdminBaseController
    {
        public override string ViewPower
        {
            get { return "RoleView"; }
        }

        public ActionResult Index()
        {
            IList<RoleDTO> roles = ServiceManagerFactory.CreateRoleService(UserGuid).GetAllRoles();
            ViewBag.Roles = GetRoleModels(roles);
            // TempData survives the redirect from Create, Update or Delete and is read here, so
            // each outcome message shows once.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        public ActionResult Powers(Guid id)
        {
            IList<RoleDTO> roles2 = ServiceManagerFactory.CreateRoleService(UserGuid).GetAllRoles();
            // The role is picked from the full list rather than fetched alone, since the same list
            // also feeds the side role list.
            RoleDTO role = roles2.FirstOrDefault(r => r.Id == id);
            IList<MenuDTO> menus = ServiceManagerFactory.CreateMenuService().GetAllMenu();

            // An unknown id does not fail: the view gets NoRole instead of RoleMenus and still
            // renders.
            if (role == null)
            {
                ViewBag.NoRole = true;
            }
            else
            {
                ViewBag.RoleMenus = GetRoleMenusModel(role, menus);
            }

            ViewBag.Roles = GetRoleModels(roles2);
            ViewBag.View = "Powers";
            ViewBag.RoleId = id.ToString();

            return View("Index");
        }

        public ActionResult Users(Guid id)
        {
            IList<RoleDTO> roles = ServiceManagerFactory.CreateRoleService(UserGuid).GetAllRoles();
            RoleDTO role = roles.FirstOrDefault(r => r.Id == id);

            if (role == null)
            {
                ViewBag.NoRole = true;
            }
            else
            {
                // Gathers every user of every role, not only the selected one, into the counter;
                // the code below only checks whether a user's key is present.
                IEnumerable<ICollection<UserDTO>> users = roles.Select(m => m.Users);

                Dictionary<Guid, int> counter = new Dictionary<Guid, int>();
                foreach (var userCollection in users)
                {
                    foreach (var u in userCollection)
                    {
                        if (!counter.ContainsKey(u.Id))
                        {
                            counter.Add(u.Id, 0);
                        }

                        counter[u.Id]++;
                    }
                }

                // Candidates are users who appear in no role at all. For example, with roles A{u1}
                // and B{u2} and users u1, u2 and u3, only u3 is offered, even while viewing A.
                var allUsers = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetAllUsers(false);
                var usersNotInRole = new List<UserDTO>();
                foreach (var user in allUsers)
                {
                    if (!counter.ContainsKey(user.Id))
                    {
                        usersNotInRole.Add(user);
                    }
                }

                ViewBag.RoleUsers = GetRoleUsersModel(role, usersNotInRole);
            }
            ViewBag.Roles = GetRoleModels(roles);
            ViewBag.View = "Users";
            ViewBag.RoleId = id.ToString();

            ActionResult result = View("Index");
            return result;
        }

        public ActionResult Create(RoleModel model)
        {
            try
            {
                // The returned role is not used; any call that does not throw sets the
                // create-success message.
                RoleDTO role = ServiceManagerFactory.CreateRoleService(UserGuid).AddRole(GetRoleDTO(model));
                TempData["ErrorMsg"] = "新建成功";
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "新建失败";
            }

            return RedirectToAction("Index");
        }

        public ActionResult Edit(Guid id)
        {
            RoleDTO role = ServiceManagerFactory.CreateRoleService(UserGuid).GetRole(id);
            RoleModel model = GetRoleModel(role);
            return View(model);
        }

        public ActionResult Update(RoleModel role)
        {
            try
            {
                IRoleService roleService = ServiceManagerFactory.CreateRoleService(UserGuid);
                // Loads the stored role and copies only Name from the form, so the other fields
                // keep their stored values. If GetRole returned null, the assignment would throw
                // and the catch would set the failure message.
                RoleDTO data = roleService.GetRole(role.Id);
                data.Name = role.Name;
                bool result = roleService.EditRole(data);
                TempData["ErrorMsg"] = "修改成功";
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "修改失败";
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Deletion accepts only POST and needs the anti-forgery token sent with the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
                var result = ServiceManagerFactory.CreateRoleService(UserGuid).DeleteRole(id);
                TempData["ErrorMsg"] = result ? "删除成功" : "删除失败";
            }
            catch (NotEmptyException)
            {
                // For NotEmptyException the message asks to clear the role's users and powers
                // first, and nothing is logged. GetRoleModel's CanBeDelete tests the same two
                // collections.
                TempData["ErrorMsg"] = "清先人员和所有权限";
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "删除失败";
            }


            return RedirectToAction("Index");
        }

        /// <summary>
        /// Status is passed to BindingRolePower and also picks the add or cancel wording. A false
        /// result maps to BadRequest and an exception to InternalServerError.
        /// </summary>
        [HttpPut]
        public ActionResult UpdatePower([System.Web.Http.FromBody]PowerUpdateModel model)
        {
            HttpStatusCode status;
            string message;

            try
            {
                bool result = ServiceManagerFactory.CreateRoleService(UserGuid).BindingRolePower(model.RoleId, model.PowerIds, model.Status);
                if (result)
                {
                    status = HttpStatusCode.OK;
                	message = model.Status ? "添加成功。" : "取消成功。";
                }
                else
                {
                    status = HttpStatusCode.BadRequest;
                    message = model.Status ? "添加失败,请稍候再试。" : "取消失败,请稍候再试。";
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                status = HttpStatusCode.InternalServerError;
                message = "请求异常。请联系管理员。";
            }

            // The outcome code travels only inside the JSON body, because Json does not set the
            // HTTP status. Callers must read the Status field.
            UpdateResultModel result2 = new UpdateResultModel()
					{
						Message = message,
						Status = status
					};
            return Json(result2);
        }

        [HttpPut]
        public ActionResult UpdateUser([System.Web.Http.FromBody]UserUpdateModel model)
        {
            HttpStatusCode status;
            string message;

            try
            {
                // Works like UpdatePower: Binding goes to BindingRoleUsers together with the user
                // list and picks the message wording.
                bool result = ServiceManagerFactory.CreateRoleService(UserGuid).BindingRoleUsers(model.Id, model.Users, model.Binding);
                if (result)
                {
                    status = HttpStatusCode.OK;
                    message = model.Binding ? "添加成功" : "取消成功";
                }
                else
                {
                    status = HttpStatusCode.BadRequest;
                    message = model.Binding ? "添加失败，请稍候再试" : "取消失败，请稍候再试";
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            
                status = HttpStatusCode.InternalServerError;
                message = "请求异常，请联系管理员。";
            }

            UpdateResultModel result2 = new UpdateResultModel()
            {
                Message = message,
                Status = status
            };
            return Json(result2);
        }
        #region Convert model

        /// <summary>
        /// Maps each role through GetRoleModel, keeping the service's order.
        /// </summary>
        private List<RoleModel> GetRoleModels(IList<RoleDTO> roles)
        {
        	List<RoleModel> list = new List<RoleModel>();
        	RoleModel roleModel;
        
        	foreach (var dto in roles)
            {
        		roleModel = GetRoleModel(dto);
        		list.Add(roleModel);
            }

            return list;
        }

        /// <summary>
        /// A role counts as deletable only when it has no powers and no users. Both collections
        /// must be non-null, or this throws.
        /// </summary>
        private RoleModel GetRoleModel(RoleDTO role)
        {
            return new RoleModel()
            {
                Id = role.Id,
                Name = role.Name,
                CanBeDelete = role.Powers.Count == 0 && role.Users.Count == 0,
            };
        }

        /// <summary>
        /// Only Name is filled, and Id keeps its default value; the result is passed to AddRole.
        /// </summary>
        private RoleDTO GetRoleDTO(RoleModel model)
        {
            RoleDTO role = new RoleDTO()
            {
                Name = model.Name,
            };

            return role;
        }
        /// <summary>
        /// 角色和菜单
        /// </summary>
        private RoleMenusModel GetRoleMenusModel(RoleDTO role, IEnumerable<MenuDTO> menus)
        {
            // Keys of this dictionary are the role's power ids. Its Selected flags stay false, and
            // GetMenusModel looks only at the keys.
            var rolePowerDics = GetPowersModel(role.Powers.ToList());
            var menuModels = GetMenusModel(menus, rolePowerDics);

            RoleMenusModel model = new RoleMenusModel()
            {
                Role = GetRoleModel(role),
                Menus = menuModels,
            };

            return model;
        }
        /// <summary>
        /// 角色权限模型部件
        /// </summary>
        private RolePowersModel GetRolePowersModel(RoleDTO role, IList<PowerDTO> powers)
        {
            Dictionary<Guid, PowerModel> powerDic = GetPowersModel(powers);
            foreach (PowerDTO p in role.Powers)
            {
                if (powerDic.ContainsKey(p.Id))
                {
                    powerDic[p.Id].Selected = true;
                }
            }

            RolePowersModel model = new RolePowersModel() {
                Role = GetRoleModel(role),
                Powers = powerDic.Values.OrderBy(p => p.Group).ToList(),
            };

            return model;
        }

        /// <summary>
        /// UsersInRole lists the role's own users; Users lists the candidates computed by the Users
        /// action.
        /// </summary>
        private RoleUserModel GetRoleUsersModel(RoleDTO role, IList<UserDTO> users)
        {
            RoleUserModel model = new RoleUserModel()
            {
                Role = GetRoleModel(role),
                UsersInRole = GetSimpleUsersModel(role.Users.ToList()),
                Users = GetSimpleUsersModel(users),
            };

            return model;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two powers share an Id.
        /// </summary>
        private Dictionary<Guid, PowerModel> GetPowersModel(IList<PowerDTO> powers) {
        	Dictionary<Guid, PowerModel> dict = new Dictionary<Guid, PowerModel>();
            foreach (var p in powers)
            {
                dict.Add(p.Id, new PowerModel()
                {
                    Id = p.Id,
                    Group = p.Group,
                    Name = p.Name,
                    Title = p.Title,
                    Selected = false,
                });
            }

            return dict;
        }

        /// <summary>
        /// Top-level menus are built with no parent; their descendants are filled in by the
        /// recursive overload.
        /// </summary>
        private List<MenuModel> GetMenusModel(IEnumerable<MenuDTO> menus,  Dictionary<Guid, PowerModel> powerDic)
        {
            List<MenuModel> menuModels = new List<MenuModel>();
            foreach (var dto in menus)
            {
                menuModels.Add(GetMenusModel(dto, powerDic));
            }

            return menuModels;
        }

        /// <summary>
        /// Builds one menu node and recurses into its children, passing the node itself as their
        /// Parent so each child links back up. Selected is true when the menu's ViewPower id is
        /// among the role's power ids. For example, a parent on P1 and a child on P2, with a role
        /// holding only P1, gives a selected parent and an unselected child. ViewPower must be
        /// non-null, and null Children becomes an empty list.
        /// </summary>
        public MenuModel GetMenusModel(MenuDTO dto, Dictionary<Guid, PowerModel> powerDic, MenuModel parent = null)
        {
        	MenuModel model = new MenuModel();            
        	model.Name = dto.Name;
        	model.ImageUrl = dto.ImageUrl;
        	model.NavigateUrl = dto.NavigateUrl;
        	model.Area = dto.Area;
        	model.SortIndex = dto.SortIndex;
        	model.PowerId = dto.ViewPower.Id;
        	model.Enabled = dto.Enabled;
            model.Parent = parent;
        	model.Selected = powerDic.ContainsKey(model.PowerId);

        	model.Children = new List<MenuModel>();
        	if (dto.Children != null)
            {
        		foreach (var d in dto.Children)
                {
        			model.Children.Add(GetMenusModel(d, powerDic, model));
                }
            }

        	return model;
        }
        #endregion
    }

    /// <summary>
    /// Body of an UpdatePower request: the role, the power ids to change, and Status, which is
    /// passed to BindingRolePower and picks the add or cancel message.
    /// </summary>
    public class PowerUpdateModel
    {
        public Guid RoleId { get; set; }
        public List<Guid> PowerIds { get; set; }
        public bool Status { get; set; }
    }
}
