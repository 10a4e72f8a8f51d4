using System.Linq;
using CALNELIA.Redis;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public partial interface ISettingService
    {
        string GetWarehouseInBillNum();
        string GetWarehouseOutBillNum(string prefix);
        string GetWarehouseOutBillNumPreview(string prefix);
    }

    public partial class SettingService
    {
        /// <summary>The day's next warehouse-in bill sequence (three digits), taken from its Redis counter.</summary>
        public string GetWarehouseInBillNum() =>
            CacheHelper.GetInstance().GetAutoDailyIncrease("WarehouseInBillNum", DatabaseIndexEnum.BillNum).ToString("000");

        /// <summary>The sequence (four digits) of the next out bill numbered with the prefix: one past the bills saved with it.</summary>
        public string GetWarehouseOutBillNumPreview(string prefix)
        {
            using (var db = NewContext())
                return (db.WarehouseOuts.Count(w => w.BillNum.StartsWith(prefix)) + 1).ToString("0000");
        }

        /// <summary>The out bill's sequence under the prefix; the bill saved with it takes it.</summary>
        public string GetWarehouseOutBillNum(string prefix) => GetWarehouseOutBillNumPreview(prefix);
    }
}
