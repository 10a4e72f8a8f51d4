/*
 * Inventory filter: inherited Id plus detail-or-sum switch and optional category.
 */
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class RepoModel : ModelBase
    {
      public bool ShowDetail { get; set; }

      public Guid? CategoryId { get; set; }
    }
}
