using System.Web.Mvc;
using CALNELIA.Web.Controllers;

namespace CALNELIA.Web.Areas.Card.Controllers
{
    /// <summary>
    /// 卡管理基础控制器
    /// </summary>
    public abstract class CardBaseController : BaseController
    {
    }
}
