/*
 * Lets Razor views, typed or untyped, read the current user as a CustomPrincipal; the as cast
 * gives null for any other principal.
 */
using CALNELIA.Web.Infrastructure;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Infrastructure
{
    public abstract class BaseViewPage : WebViewPage
    {
        public virtual new CustomPrincipal User
        {
            get { return base.User as CustomPrincipal; }
        }
    }

    public abstract class BaseViewPage<TModel> : WebViewPage<TModel>
    {
        public virtual new CustomPrincipal User
        {
            get { return base.User as CustomPrincipal; }
        }
    }
}
