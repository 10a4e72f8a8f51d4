/*
 * Admin user management lists and searches users, creates and edits accounts, forbids or deletes
 * them, re-enables them and resets passwords, each through a user management service created for
 * the current UserGuid. Form models are turned into UserDTO objects inline, and the chosen title
 * is sent only as a TitleDTO carrying its Id. Deletion takes two steps: a GET shows a confirmation
 * view, with IsForbidden choosing the mode, and a POST to DoDelete or DoDeletedUser performs it.
 * ResetPassword reports through TempData["ErrorMsg"], which the GET Index copies into ViewBag
 * after the redirect.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Admin.Models;
using CALNELIA.Database;
using CALNELIA.Redis.Cache;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    [Authorize]
    public class UserController : AdminBaseController
    {
        public override string ViewPower => "UserView";
  

        public ActionResult Index()
        {
              ViewBag.Users = ServiceManagerFactory.CreateUserManagementService(UserGuid)
                   .GetAllUsers(true);
            var isAdmin = false;
            // The admin flag is true when the current user's UserName contains "admin" anywhere,
            // compared ordinally and case-sensitively. For example, "sysadmin" qualifies but
            // "Admin" does not.
            if (ServiceManagerFactory.CreateUserManagementService(UserGuid)
                .GetUserById(UserGuid).UserName.Contains("admin"))
            {
                isAdmin = true;
            } 
            ViewBag.IsAdmin = isAdmin;
            // Picks up the message that ResetPassword left in TempData. Reading it marks the entry
            // for removal after this request.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(UserQueryModel model)
        {
            var isAdmin = false;
            if (ServiceManagerFactory.CreateUserManagementService(UserGuid)
                .GetUserById(UserGuid).UserName.Contains("admin"))
            {
                isAdmin = true;
            }
            ViewBag.IsAdmin = isAdmin;   
              // A search uses the name overload of GetAllUsers, and this post does not read
              // TempData.
              ViewBag.Users = ServiceManagerFactory.CreateUserManagementService(UserGuid)
                   .GetAllUsers(model.Name);  
            return View(model);
        }
   
        public ActionResult Create()
        {
            return View(new UserModel());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(UserModel model)
        {
            if (!ModelState.IsValid)
                return View(model);

                // Guid.Parse throws if TitleId is null or not a GUID, and it runs outside the try
                // block below.
                var userDto = new UserDTO
                {
                      Email = model.Email,
                    IsActived = model.IsActived,
                    Name = model.Name,
                    UserName = model.UserName, 
                    Title = new TitleDTO { Id = Guid.Parse(model.TitleId) },
                };

                // CreateUser receives the SHA-1 string produced by EncryptSha1 rather than the
                // plain password.
                var pwd = model.Password.EncryptSha1();//加密密码
                // Only UserAlreadyExistException is caught. Other exceptions leave this action.
                try
                {
                    var result = ServiceManagerFactory.CreateUserManagementService(UserGuid)
                        .CreateUser(userDto, pwd);
                    ViewBag.ErrorMsg = "新建成功";
                }
                catch (UserAlreadyExistException)
                {
                    ViewBag.ErrorMsg = "该用户已存在";
                }
            
            // A fresh UserModel clears the form whether or not the user was created, and the
            // message travels in ViewBag because there is no redirect.
            return View(new UserModel());
          
        }

        public ActionResult Edit(Guid id)
        {
          
            var model = GetUser(id);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(UserModel model)
        {

            if (!ModelState.IsValid)
                return View(model);


            var userDto = new UserDTO
            {
                Id = Guid.Parse(model.Id),
                Name = model.Name,
                Email = model.Email,
                IsActived = model.IsActived,
                UserName = model.UserName,
                Title = new TitleDTO { Id = Guid.Parse(model.TitleId) }
            };
       

            // The success message is set whenever UpdateUser returns without throwing, and the
            // edited model is shown again.
            ServiceManagerFactory.CreateUserManagementService(UserGuid).UpdateUser(userDto); 
            ViewBag.ErrorMsg = "更新成功";
            return View(model);
        }

        /// <summary>
        /// Because this action is named View, the call below is resolved by argument type: a
        /// UserModel argument selects the base Controller.View(object) overload, not this method.
        /// </summary>
        public ActionResult View(Guid id)
        {
            var model = GetUser(id);
            return View(model);
        }

        /// <summary>
        /// isForbidden defaults to true. DeletedUser redirects here with false, and the flag is
        /// stored on the model for the confirmation view.
        /// </summary>
        public ActionResult Delete(Guid id,bool isForbidden=true)
        {
            var model = GetUser(id);
            model.IsForbidden = isForbidden;
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DoDelete(Guid id)
        { 
            // DeleteUser receives the acting user's id, parsed from the UserId string, and the
            // target user's id.
            ServiceManagerFactory.CreateUserManagementService(UserGuid)
                .DeleteUser(Guid.Parse(UserId), id);
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return RedirectToAction("Index");
        }

        public ActionResult DeletedUser(Guid id)
        { 
            
            // This GET only forwards to the Delete confirmation in its non-forbidding mode.
            return RedirectToAction("Delete", new { id = id, isForbidden = false });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DoDeletedUser(Guid id)
        {
            // Unlike DoDelete, only the target id is passed here.
            ServiceManagerFactory.CreateUserManagementService(UserGuid)
                   .DeleteUserNotForbidden(id);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// 启用账户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult StartUp(Guid id)
        {
            // StartUpUser receives the acting user's id and the id of the account to re-enable.
            ServiceManagerFactory.CreateUserManagementService(UserGuid)
                .StartUpUser(Guid.Parse(UserId), id);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns> 
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ResetPassword(Guid id)
        {
            // Both outcomes write to the same TempData key, so Index shows the message after the
            // redirect either way.
            if (!ServiceManagerFactory.CreateUserManagementService(UserGuid)
                  .ResetPassword(id))
            {
                TempData["ErrorMsg"] = "密码重置失败";
            }
            else
            {
                TempData["ErrorMsg"] = "密码重置成功";
              
            }


             return RedirectToAction("Index");
        }


        /// <summary>
        /// Only the first department is copied. An empty Depts or a null Title leaves the matching
        /// model fields null through FirstOrDefault and ?.
        /// </summary>
        private UserModel GetUser(Guid id)
        {
            var userdto = ServiceManagerFactory.CreateUserManagementService(UserGuid)
                .GetUserById(id);
            var userModel = new UserModel
            { 
                Id = userdto.Id.ToString(),
                Name = userdto.Name,
                UserName = userdto.UserName,
                IsActived = userdto.IsActived,
                Email = userdto.Email,
                DeptId = userdto.Depts.FirstOrDefault()?.Id.ToString(),
                DeptName = userdto.Depts.FirstOrDefault()?.Name,
                 DeptCode = userdto.DeptCode,
                TitleId = userdto.Title?.Id.ToString(),
                TitleName = userdto.Title?.Name                                           
            };
            return userModel;
        }
    }
}
