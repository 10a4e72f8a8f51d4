using System;
using System.Linq;
using CALNELIA.DTO.User;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.UserMgm
{
    public partial interface IUserManagementService
    {
        UserDTO CheckLoginForMicroplate(string userName, string encryptedPassword);
        UserDTO GetUser(string userName);
    }

    public partial class UserManagementService
    {
        /// <summary>CheckLogin for the lab clients: a wrong password or a forbidden account is a UserNotExistException too.</summary>
        public UserDTO CheckLoginForMicroplate(string userName, string encryptedPassword)
        {
            try
            {
                return CheckLogin(userName, encryptedPassword);
            }
            catch (AuthenticationFailedException)
            {
                throw new UserNotExistException();
            }
        }

        /// <summary>The user (not removed) of the user name with its departments; null when there is none.</summary>
        public UserDTO GetUser(string userName)
        {
            using (var db = NewContext())
                return Live(db).FirstOrDefault(u => u.UserName == userName).ToDto();
        }
    }
}
