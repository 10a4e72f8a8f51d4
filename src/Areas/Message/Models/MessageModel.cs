/*
 * Holds one message row flattened for the message list; MessageController fills it and sets
 * missing collection and report times to DateTime.MinValue.
 */
using System;
using System.Web;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Message.Models
{
    public class MessageModel : ModelBase
    {
        public DateTime Created { get; set; }

        public string Content { get; set; }

        public string Name { get; set; }

        public string PlasmaCard { get; set; }
        public string SupplyNum { get; set; }

        public DateTime CollectedTime { get; set; }

        public DateTime ReportTime { get; set; }

        public string Result { get; set; }
    }
}
