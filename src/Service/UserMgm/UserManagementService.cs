/*
 * Keeps user accounts: sign-in, listing, creating, editing, enabling and disabling, soft removal
 * and passwords. Live builds the shared base query of users not marked IsDeleted, with title and
 * departments loaded, and most reads start from it. Two flags mark an account: IsActived false
 * forbids sign-in while the account still lists, and IsDeleted true hides it from every Live-based
 * read while the row stays. Passwords arrive already hashed and are stored and compared as text,
 * except in ResetPassword, which hashes the setting value itself.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.User;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.UserMgm
{
    public partial interface IUserManagementService
    {
        UserDTO CheckLogin(string userName, string encryptedPassword);
        IList<UserDTO> GetAllUsers();
        IList<UserDTO> GetAllUsers(bool active);
        IList<UserDTO> GetAllUsers(string name);
        UserDTO GetUserById(Guid id);
        UserDTO CreateUser(UserDTO user, string encryptedPassword);
        bool UpdateUser(UserDTO user);
        bool DeleteUser(Guid operatorId, Guid id);
        bool DeleteUserNotForbidden(Guid id);
        bool StartUpUser(Guid operatorId, Guid id);
        bool ResetPassword(Guid id);
        bool UpdatePassword(AccountDTO account);
    }

    public partial class UserManagementService : ServiceBase, IUserManagementService
    {
        /// <summary>Password a reset gives when the ResetPassword setting is empty.</summary>
        public const string DefaultResetPassword = "Calnelia@123";

        public UserManagementService(Guid userId) : base(userId) { }

        /// <summary>
        /// Each department is loaded together with its Parent; the query is bound to the given
        /// context, so it must be enumerated while that context is open.
        /// </summary>
        private static IQueryable<User> Live(PowerContext db) =>
            db.Users.Include(u => u.Title).Include(u => u.Depts.Select(d => d.Parent)).Where(u => !u.IsDeleted);

        /// <summary>Signs in by user name and SHA1 password: unknown or removed user → UserNotExistException,
        /// wrong password or forbidden account → AuthenticationFailedException.</summary>
        public UserDTO CheckLogin(string userName, string encryptedPassword)
        {
            using (var db = NewContext())
            {
                var user = Live(db).FirstOrDefault(u => u.UserName == userName);
                if (user == null) throw new UserNotExistException();
                // A forbidden account and a wrong password give the same exception, so the caller
                // cannot tell them apart; the comparison ignores letter case, so hashes that
                // differ only in case match.
                if (!user.IsActived || !string.Equals(user.Password, encryptedPassword, StringComparison.OrdinalIgnoreCase))
                    throw new AuthenticationFailedException();
                return user.ToDto();
            }
        }

        public IList<UserDTO> GetAllUsers()
        {
            using (var db = NewContext())
                return Live(db).OrderBy(u => u.UserName).ToList().Select(u => u.ToDto()).ToList();
        }

        /// <summary>active: only enabled accounts; otherwise every account that is not removed.</summary>
        public IList<UserDTO> GetAllUsers(bool active)
        {
            using (var db = NewContext())
                return Live(db).Where(u => !active || u.IsActived).OrderBy(u => u.UserName).ToList().Select(u => u.ToDto()).ToList();
        }

        /// <summary>Users whose name or user name contains the text (all when it is empty).</summary>
        public IList<UserDTO> GetAllUsers(string name)
        {
            using (var db = NewContext())
            {
                var query = Live(db);
                // A null, empty or whitespace-only name skips the filter and lists all live users.
                if (!string.IsNullOrWhiteSpace(name))
                    query = query.Where(u => u.Name.Contains(name) || u.UserName.Contains(name));
                return query.OrderBy(u => u.UserName).ToList().Select(u => u.ToDto()).ToList();
            }
        }

        public UserDTO GetUserById(Guid id)
        {
            using (var db = NewContext())
            {
                var user = Live(db).FirstOrDefault(u => u.Id == id);
                if (user == null) throw new UserNotExistException();
                return user.ToDto();
            }
        }

        public UserDTO CreateUser(UserDTO dto, string encryptedPassword)
        {
            using (var db = NewContext())
            {
                // Only live accounts block a user name, so the name of a removed account can be
                // taken again.
                if (db.Users.Any(u => u.UserName == dto.UserName && !u.IsDeleted))
                    throw new UserAlreadyExistException();
                var user = new User
                {
                    Id = Guid.NewGuid(), UserName = dto.UserName, Name = dto.Name, Email = dto.Email,
                    IsActived = dto.IsActived, Password = encryptedPassword, Created = DateTime.Now,
                    TitleId = dto.Title == null || dto.Title.Id == Guid.Empty ? (Guid?)null : dto.Title.Id
                };
                db.Users.Add(user);
                db.SaveChanges();
                // Reloads the saved user through Live so the returned DTO carries its title and
                // departments; the id comes from Guid.NewGuid, never from the DTO.
                return GetUserById(user.Id);
            }
        }

        public bool UpdateUser(UserDTO dto)
        {
            using (var db = NewContext())
            {
                var user = db.Users.FirstOrDefault(u => u.Id == dto.Id && !u.IsDeleted);
                if (user == null) throw new UserNotExistException();
                // The duplicate check skips the user itself, so saving an unchanged user name
                // passes.
                if (db.Users.Any(u => u.Id != dto.Id && u.UserName == dto.UserName && !u.IsDeleted))
                    throw new UserAlreadyExistException();
                // Password and Created keep their values; only these profile fields and the title
                // change.
                user.UserName = dto.UserName;
                user.Name = dto.Name;
                user.Email = dto.Email;
                user.IsActived = dto.IsActived;
                user.TitleId = dto.Title == null || dto.Title.Id == Guid.Empty ? (Guid?)null : dto.Title.Id;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Forbids (disables) the account; an operator cannot forbid himself.</summary>
        public bool DeleteUser(Guid operatorId, Guid id) => SetActived(operatorId, id, false);

        /// <summary>Enables a forbidden account again.</summary>
        public bool StartUpUser(Guid operatorId, Guid id) => SetActived(operatorId, id, true);

        private bool SetActived(Guid operatorId, Guid id, bool actived)
        {
            // An operator may not forbid his own account: this returns false before any database
            // work, while enabling oneself passes.
            if (!actived && operatorId == id) return false;
            using (var db = NewContext())
            {
                // Removed accounts throw here, so they cannot be enabled again.
                var user = db.Users.FirstOrDefault(u => u.Id == id && !u.IsDeleted);
                if (user == null) throw new UserNotExistException();
                user.IsActived = actived;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Removes the account: it leaves its roles and departments and is listed no more.</summary>
        public bool DeleteUserNotForbidden(Guid id)
        {
            using (var db = NewContext())
            {
                var user = db.Users.Include(u => u.Roles).Include(u => u.Depts).FirstOrDefault(u => u.Id == id && !u.IsDeleted);
                if (user == null) throw new UserNotExistException();
                // Role and department links are cleared; the user row itself stays, marked removed
                // and forbidden, so GetUserByIdOther can still find it.
                user.Roles.Clear();
                user.Depts.Clear();
                user.IsActived = false;
                user.IsDeleted = true;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Sets the password to the ResetPassword setting (DefaultResetPassword when that is empty).</summary>
        public bool ResetPassword(Guid id)
        {
            // The setting is read through a separate SettingService before this method's context
            // opens.
            var password = new SettingService(UserId).GetStringValue(SettingKeyEnum.ResetPassword);
            if (string.IsNullOrEmpty(password)) password = DefaultResetPassword;
            using (var db = NewContext())
            {
                var user = db.Users.FirstOrDefault(u => u.Id == id && !u.IsDeleted);
                // Unlike the other writes, an unknown or removed user gives false rather than an
                // exception.
                if (user == null) return false;
                // The plain setting value is hashed here, whereas CreateUser and UpdatePassword
                // store the password they are given as is.
                user.Password = password.EncryptSha1();
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Changes the password when the old one matches; unknown user or wrong old password → UserNotExistException.</summary>
        public bool UpdatePassword(AccountDTO account)
        {
            using (var db = NewContext())
            {
                var user = db.Users.FirstOrDefault(u => u.Id == account.Id && !u.IsDeleted);
                // A wrong old password throws the same exception as a missing user; the comparison
                // ignores letter case as in CheckLogin.
                if (user == null || !string.Equals(user.Password, account.OldPassword, StringComparison.OrdinalIgnoreCase))
                    throw new UserNotExistException();
                user.Password = account.NewPassword;
                db.SaveChanges();
                return true;
            }
        }
    }
}
