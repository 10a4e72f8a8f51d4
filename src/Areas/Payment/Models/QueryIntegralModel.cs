/*
 * Paging query model that also carries the integral rows Index fills for the view.
 */
using CALNELIA.Web.Models;
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.Payment.Models
{
    public class QueryIntegralModel : BaseQueryModel
    {
        public IList<IntegralModel> integrals { get; set; }
    }
}
