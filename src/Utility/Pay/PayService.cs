using CALNELIA.Utility.Helper;
using Newtonsoft.Json.Linq;

namespace CALNELIA.Utility.Pay
{
    /// <summary>Client of the online payment system (setting PaymentSystemUrl, used when PaymentSystemIsOpen).</summary>
    public class PayService
    {
        /// <summary>Hands the system the bill of a donor's payment; whether it took it.</summary>
        public bool SavePayBill(string idNum, decimal totalFee, string url, string stationCode)
        {
            var answer = JObject.Parse(HttpRequestHelper.PostRequest(url + "SavePayBill", new { IdNum = idNum, TotalFee = totalFee, StationCode = stationCode }));
            return (string)answer["code"] == "1";
        }
    }
}
