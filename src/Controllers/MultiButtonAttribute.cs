/*
 * Selects actions for forms with several submit buttons: a decorated action is chosen only when
 * the posted form has a key equal to Name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Controllers
{
    /// <summary>
    /// 多Button
    /// </summary>
    public class MultiButtonAttribute : ActionNameSelectorAttribute
    {
        public string Name { get; set; }

        public MultiButtonAttribute(string name)
        {
            Name = name;
        }

        public override bool IsValidName(ControllerContext controllerContext, string actionName, MethodInfo methodInfo)
        {
            // If Name is unset or empty, nothing matches, so that action is never selected.
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }
            var request = controllerContext.HttpContext.Request;
            return request.Form.AllKeys.Contains(Name);
        }
    }
}
