/*
 * Extends IdsModel with a plasma number that is trimmed whenever it is assigned, and with two
 * navigation flags that default to false. SupplyNum reads and writes the private SupplyNumStr.
 */
using CALNELIA.Web.Areas.Regist.Models;
using System;

namespace CALNELIA.Web.Areas.Payment.Models
{
    public class PaymentIdsNumModel : IdsModel
    {
        public string SupplyNum
        {
            get
            {
                return this.SupplyNumStr;
            }
            set
            {
                // "?." keeps null as null; otherwise " A12 " is stored as "A12".
                this.SupplyNumStr = value?.Trim();
            }
        }

        private string SupplyNumStr { get; set; }

        /// <summary>
        /// 返回到当日体检
        /// </summary>
        public bool ReturnToIntradayPlysicalExam { get; set; } = false;

        /// <summary>
        /// 保存并编辑
        /// </summary>
        public bool SaveToEdit { get; set; } = false;
    }
}
