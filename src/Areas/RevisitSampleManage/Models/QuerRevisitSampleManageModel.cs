/*
 * Query model for revisit sample management; its constructor sets the inherited search-box flags
 * and labels, and idnum carries the entered key.
 */
using CALNELIA.DTO.User;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.RevisitSampleManage.Models
{
    public class QuerRevisitSampleManageModel : BaseQueryModel
    {
        public QuerRevisitSampleManageModel()
        {
            ShowCrteria = true;
            ShowTime = false;
            CrteriaTitle = "身份证/供浆证号";
            CrteriaPlaceHolder = "身份证/供浆证号";
            ShowReadCardButton = false;

        }

        public string idnum { get; set; }

    }
}
