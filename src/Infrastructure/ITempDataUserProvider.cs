/*
 * Returns a user identifier string for a given controller context.
 */
using StackExchange.Redis;
using System.Web;
using System.Web.Mvc;

 namespace CALNELIA.Web.Infrastructure
{
    public interface ITempDataUserProvider
    {
        string GetUser(ControllerContext context);
    }
}
