/*
 * Defines a principal holding an email-based identity plus a user name, a user model and an admin
 * flag, and a model with the same three fields but no identity.
 */
using CALNELIA.DTO;
using CALNELIA.Web.Models;
using System.Security.Principal;

namespace CALNELIA.Web.Infrastructure
{
    public class CustomPrincipal : ICustomPrincipal
    {
        public IIdentity Identity { get; private set; }

        public bool IsInRole(string role)
        {
            // Always false, whatever role is asked.
            return false;
        }

        public bool IsAdmin { get; set; } = false;

        public CustomPrincipal(string email)
        {
            this.Identity = new GenericIdentity(email);
        }

        public string UserName { get; set; }

        public UserModel User { get; set; }
    }

    public class CustomPrincipalSerializeModel
    {
        public string UserName { get; set; }

        public UserModel User { get; set; }

        public bool IsAdmin { get; set; } = false;
    }
}
