using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.History.Models
{
    /// <summary>
    /// One history entry: TargetId and TableName identify the changed record, with data before and
    /// after.
    /// </summary>
    public class HistoryModel : ModelBase
    {
        #region Add your view properties
        public string TargetId { get; set; }

        public string OperatorName { get; set; }

        public DateTime Created { get; set; }

        public string TableName { get; set; }

        public string DataBefore { get; set; }

        public string DataAfter { get; set; }

        public string OperatorNamestring { get; set; }

        public string work { get; set; }
        #endregion
    }
}
