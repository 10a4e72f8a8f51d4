/*
 * Extends IdsModel with a temporary supply number that is trimmed when set, while null stays null.
 */
using System;
using System.Web;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.RevisitSampleManage.Models
{
    public class TempBloodSampleIdsNumModel: IdsModel
    {
        private String tempSupplyNum;

        public String TempSupplyNum {
            get { return this.tempSupplyNum; }
            set { this.tempSupplyNum = value?.Trim(); }
            }

    }
    
}
