/*
 * Query and display model for system operation log entries, extending BaseQueryModel with log
 * fields and a keyword.
 */
using System;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Admin.Models
{
    public class SysOptionLogModel : BaseQueryModel
    {
        public SysOptionLogModel()
        {
            // Sets the inherited ShowCrteria flag to false on every new instance, including
            // instances created by model binding.
            ShowCrteria = false;
        }

        public SysOptionLogTypeEnum LogType { get; set; }

        public string LogContent { get; set; }

        public Guid? CreatorUserId { get; set; }

        public string OperatorAccount { get; set; }

        public DateTime LogTime { get; set; }

        public string Keyword { get; set; }
    }
}
