using System;
using System.Collections.Generic;
using CALNELIA.Web.Models.Report;

namespace CALNELIA.Web.ViewModels.Report
{
    /// <summary>The dashboard figures with the time they were read.</summary>
    public class DashboardViewModel
    {
        public IList<DasbboardreportModel> Reports { get; set; } = new List<DasbboardreportModel>();
        public DateTime Created { get; set; } = DateTime.Now;
    }
}
