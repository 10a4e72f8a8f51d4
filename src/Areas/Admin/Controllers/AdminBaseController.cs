/*
 * Shared base for admin controllers that turns user DTOs into id-and-name models and can drop any
 * user whose id is already a key in a given dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.User;
using CALNELIA.Web.Areas.Admin.Models;
using CALNELIA.Web.Controllers;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    public abstract class AdminBaseController : BaseController
    {
        protected List<SimpleUserModel> GetUserNotInDic(IList<UserDTO> users, Dictionary<Guid, int> dic)
        {
            // Only key presence is checked and the int values are ignored; a null list or
            // dictionary throws.
            var userModels = GetSimpleUsersModel(users).Where(u=>!dic.ContainsKey(u.Id)).ToList();
            return userModels;
        }
        protected List<SimpleUserModel> GetSimpleUsersModel(IList<UserDTO> users)
        {
            var simpleUsers=users.Select(u=>new SimpleUserModel(){Id=u.Id,Name=u.Name}).ToList();
            return simpleUsers;
        }
    }
}
