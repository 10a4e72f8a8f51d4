using System;
using System.Data.Entity;
using System.Linq;
using CALNELIA.DTO.User;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.UserMgm
{
    public partial interface IUserManagementService
    {
        UserDTO GetUserByIdOther(Guid id);
    }

    public partial class UserManagementService
    {
        /// <summary>The user, removed or not (the author of an older record); UserNotExistException when there is none.</summary>
        public UserDTO GetUserByIdOther(Guid id)
        {
            using (var db = NewContext())
                return db.Users.Include(u => u.Title).Include(u => u.Depts.Select(d => d.Parent)).FirstOrDefault(u => u.Id == id)?.ToDto()
                       ?? throw new UserNotExistException(id.ToString());
        }
    }
}
