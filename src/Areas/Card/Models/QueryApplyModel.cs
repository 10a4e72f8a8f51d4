/*
 * Query settings for card application searches, with defaults set in the constructor.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Card.Models
{
    public class QueryApplyModel : BaseQueryModel
    {
        public QueryApplyModel()
        {
            ShowStation = true;
            CrteriaTitle = "身份证/档案号/姓名";
            CrteriaPlaceHolder = "身份证/档案号/姓名";
            ShowReadCardButton = false;

            ShowPlasmaStatusInApply = true;
            PlasmaStatusEnumType = typeof(PlasmaStatusEnum);

            ShowArchiveStatusInApply = true;
            ArchiveStatusEnumType = typeof(ArchiveStatusEnum);

            // Only under the Henan company setting does the search start seven days back;
            // otherwise From keeps its inherited value.
            if (ConfigHelper.CompanyName == CompanyNameEnum.Henan)
                From = DateTime.Now.AddDays(-7);
        }
        public ArchiveModel Archive { get; set; }
    }
}
