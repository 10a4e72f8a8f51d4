using System.Web;

namespace CALNELIA.Web.Areas.History.Models
{
    public class QuerHistoryModel : Web.Models.BaseQueryModel
    {
        /// <summary>
        /// Defaults: criteria input off and time filter on; callers may change both.
        /// </summary>
        public QuerHistoryModel()
        {
            ShowCrteria = false;
            ShowTime = true;
        }
        public string name { get; set; }
        public string tablename { get; set; }
        public string TargetId { get; set; }
        public string work { get; set; }
        public string idnum{ get; set; }
    }
}
