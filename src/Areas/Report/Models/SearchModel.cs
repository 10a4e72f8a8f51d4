/*
 * Carries a report key, title, group and its conditions; the controller sets ShowReport only after
 * a posted search.
 */
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.Report.Models
{
    public class SearchModel
    {
        public string Key { get; set; }

        public string Title { get; set; }

        public string Group { get; set; }

        public IList<ConditionModel> Conditions { get; set; }

        public bool ShowReport { get; set; } = false;
    }
}
