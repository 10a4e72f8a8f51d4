/*
 * Query model for the message list that turns on the criteria and time filters.
 */
using System.Web;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Message.Models
{
    public class QuerMessageModel : BaseQueryModel
    {
        public QuerMessageModel()
        {
            ShowCrteria = true;
            ShowTime = true;
        }
    }
}
