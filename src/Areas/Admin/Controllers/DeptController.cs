/*
 * Admin MVC controller for departments that lists, creates, edits, shows and deletes them through
 * the department service, and adds or removes department users through a JSON PUT endpoint. Each
 * action gets a fresh service from ServiceManagerFactory for the current UserGuid. Index, Delete
 * and Users share one path: they load all departments and all active users, turn them into
 * DeptModel rows with GetDeptModels, and render the Index view. Status text for both success and
 * failure goes into ViewBag.ErrorMsg.
 */
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Admin.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    [Authorize]
    public class DeptController : AdminBaseController
    {
        /// <summary>
        /// Permission name this controller reports to its admin base class.
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "DeptView";
            }
        }

        // GET: Admin/Dept
        public ActionResult Index()
        {
            var allUsers = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetAllUsers(active: true);

            ViewBag.Depts = GetDeptModels(ServiceManagerFactory.CreateDeptService(UserGuid).GetAllDepts(), allUsers);

            return View();
        }

        public ActionResult Create()
        {
            return View(new DeptModel());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(DeptModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            // A blank name re-renders the form without any status message.
            if (model.Name.IsEmpty())
            {
                return View(model);
            }
            var dept = new DeptDTO
            {
                Name = model.Name,
                Description = model.Description,
                SortIndex = model.SortIndex,
                DeptType = model.DeptType,
                Code = model.Code,
            };


            // An empty ParentId creates a top-level department; any other text must be a GUID, or
            // Guid.Parse throws FormatException.
            if (!string.IsNullOrEmpty(model.ParentId)) { dept.Parent = new DeptDTO { Id = Guid.Parse(model.ParentId) }; }


            var result = ServiceManagerFactory.CreateDeptService(UserGuid).AddDept(dept);
            // AddDept signals failure with null rather than an exception.
            if (result != null)
            {
                ViewBag.ErrorMsg = "新建成功";
            }
            else
            {
                ViewBag.ErrorMsg = "新建失败";
            }

            // The submitted model is rendered again, so the form keeps the entered values after
            // the save.
            return View(model);
        }

        public ActionResult Edit(Guid id)
        {
            var model = GetDept(id);

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(DeptModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            // Unlike Create, there is no blank-name check here. Parent is null only when ParentId
            // is null.
            var dept = new DeptDTO
            {
                Id = Guid.Parse(model.Id),
                Name = model.Name,
                Description = model.Description,
                DeptType = model.DeptType,
                Code = model.Code,
                SortIndex = model.SortIndex,
                Parent = model.ParentId == null ? null : new DeptDTO { Id = Guid.Parse(model.ParentId) }
            };
            var result = ServiceManagerFactory.CreateDeptService(UserGuid).UpdateDept(dept);
            if (result)
            {
                ViewBag.ErrorMsg = "更新成功";
            }
            else
            {
                ViewBag.ErrorMsg = "更新失败";
            }

            return View(model);
        }

        /// <summary>
        /// Inside this action, View(model) binds to the base Controller.View(object) overload,
        /// because DeptModel is not a Guid.
        /// </summary>
        public ActionResult View(Guid id)
        {
            var model = GetDept(id);

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
                var result = ServiceManagerFactory.CreateDeptService(UserGuid).DeleteDept(id);
                if (result)
                {
                    ViewBag.ErrorMsg = "删除成功";
                }
                else
                {
                    ViewBag.ErrorMsg = "删除失败";
                }
            }
            catch (NotEmptyException ex)
            {
                // Org tells the reason: "dept" means users remain and "children" means
                // subdepartments remain. Any other value leaves ErrorMsg unset.
                if (ex.Org == "dept")
                {
                    ViewBag.ErrorMsg = "部门还有人员，请先清除";
                }
                if (ex.Org == "children")
                {
                    ViewBag.ErrorMsg = "部门还有子部门，请先清除";
                }
            }

            // The list is reloaded after the delete attempt so it reflects the current state. The
            // Index view is rendered directly rather than redirected to.
            var allUsers = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetAllUsers(active: true);

            ViewBag.Depts = GetDeptModels(ServiceManagerFactory.CreateDeptService(UserGuid).GetAllDepts(), allUsers);

            return View("Index");
        }

        /// <summary>
        /// Binding true attaches model.Users to department model.Id and false detaches them. The
        /// outcome is carried in the Status field of the JSON body; the response's own HTTP status
        /// is not set here.
        /// </summary>
        [HttpPut]
        public ActionResult UpdateUser([System.Web.Http.FromBody]UserUpdateModel model)
        {
            System.Net.HttpStatusCode code;
            string message;
            try
            {
                var result = ServiceManagerFactory.CreateDeptService(UserGuid).BindingDeptUsers(model.Id, model.Users, model.Binding);
                if (result)
                {
                    code = System.Net.HttpStatusCode.OK;
                    message = model.Binding ? "添加成功" : "取消成功";
                }
                else
                {
                    code = System.Net.HttpStatusCode.BadRequest;
                    message = model.Binding ? "添加失败，请稍候再试" : "取消失败，请稍候再试";
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                message = "请求异常，请联系管理员。";
                code = System.Net.HttpStatusCode.InternalServerError;
            }

            var updateResult = new UpdateResultModel
            {
                Message = message,
                Status = code

            };

            return Json(updateResult);
        }

        public ActionResult Users(Guid id)
        {
            // The department list is fetched once and used both to find the selected department
            // and to build the list.
            var depts = ServiceManagerFactory.CreateDeptService(UserGuid).GetAllDepts();
            var dept = depts.FirstOrDefault(r => r.Id == id);
            var allUsers = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetAllUsers(active: true);
            if (dept == null)
            {
                // An unknown id sets NoDept instead of failing, and the list is still shown.
                ViewBag.NoDept = true;
            }
            else
            {
                ViewBag.DeptUsers = GetDeptUsersModel(dept, allUsers);
            }

            ViewBag.Depts = GetDeptModels(depts, allUsers);
            // View and DeptId are passed to the Index view together with the department list.
            ViewBag.View = "Users";
            ViewBag.DeptId = id.ToString();
            return View("Index");
        }

        /// <summary>
        /// Works in two passes. The first builds a model per department and records in canNotDelete
        /// every id that is some department's parent. The second clears CanBeDelete on those
        /// models. Example: A with no parent and B with parent A, neither with users. Both start
        /// deletable, then A becomes non-deletable because B names it as parent.
        /// </summary>
        private List<DeptModel> GetDeptModels(IList<DeptDTO> depts, IList<UserDTO> allUsers)
        {
            var returnList = new List<DeptModel>();
            var canNotDelete = new Dictionary<string, bool>();

            foreach (var dept in depts)
            {
                // Counts the active users whose Depts contain this department; this scans all
                // users once per department.
                var usersInDept = allUsers.Where(d => d.Depts.Any(c => c.Id == dept.Id)).ToList();
                var m = GetDeptModel(dept, usersInDept.Count);
                if (dept.Parent != null)
                {
                    // The key check stops Add from throwing when two departments share a parent.
                    // Keys are Guid strings, matching DeptModel.Id.
                    if (!canNotDelete.ContainsKey(dept.Parent.Id.ToString()))
                    {
                        canNotDelete.Add(dept.Parent.Id.ToString(), true);
                    }
                }


                returnList.Add(m);
            }
            foreach (var item in returnList)
            {
                if (canNotDelete.ContainsKey(item.Id))
                {
                    item.CanBeDelete = false;
                }
            }
            return returnList;
        }

        /// <summary>
        /// Builds the user panel for one department: its members, plus candidate users taken from
        /// those with no department at all and passed to GetUserNotInDic with the member ids.
        /// </summary>
        private DeptUserModel GetDeptUsersModel(DeptDTO dept, IList<UserDTO> allUsers)
        {
            var usersInDept = allUsers.Where(d => d.Depts.Any(c => c.Id == dept.Id)).ToList();
            var returnModel = new DeptUserModel
            {
                Dept = GetDeptModel(dept, usersInDept.Count),
                UsersInDept = GetSimpleUsersModel(usersInDept.ToList())
            };

            var usersInAnyDeptDic = new Dictionary<Guid, int>();
            foreach (var user in usersInDept)
            {
                usersInAnyDeptDic.Add(user.Id, 1);
            }

            var usersNotInDept = allUsers.Where(d => d.Depts.Count == 0).ToList();
            returnModel.Users = GetUserNotInDic(usersNotInDept, usersInAnyDeptDic);

            return returnModel;

        }


        /// <summary>
        /// CanBeDelete here depends only on the user count; GetDeptModels also clears it for
        /// departments that have children.
        /// </summary>
        private DeptModel GetDeptModel(DeptDTO dept, int usersInDeptCount)
        {
            return new DeptModel
            {
                Id = dept.Id.ToString(),
                Name = dept.Name,
                ParentName = dept.Parent?.Name,
                Code = dept.Code,
                Description = dept.Description,
                SortIndex = dept.SortIndex,
                CanBeDelete = usersInDeptCount == 0,
                DeptType = dept.DeptType

            };
        }

        /// <summary>
        /// Unlike GetDeptModel, this also fills ParentId, which the edit form posts back so Edit
        /// can rebuild the parent link.
        /// </summary>
        private DeptModel GetDept(Guid id)
        {
            var dept = ServiceManagerFactory.CreateDeptService(UserGuid).GetDept(id);
            var model = new DeptModel
            {
                Id = dept.Id.ToString(),
                Name = dept.Name,
                Description = dept.Description,
                SortIndex = dept.SortIndex,
                ParentName = dept.Parent?.Name,
                ParentId = dept.Parent?.Id.ToString(),
                Code = dept?.Code,
                DeptType = dept.DeptType,
            };
            return model;
        }
    }
}
