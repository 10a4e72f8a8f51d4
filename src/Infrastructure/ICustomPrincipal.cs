/*
 * A principal that also carries the signed-in user's UserModel.
 */
using CALNELIA.Web.Models;
using System.Security.Principal;
using System.Web;

namespace CALNELIA.Web.Infrastructure
{
    interface ICustomPrincipal: IPrincipal
    {
        UserModel User { get; set; }
    }
}
