/*
 * Returns an integer daily order together with the supply number, name and sex as strings.
 */
namespace CALNELIA.Web.Models.AndroidSelfServer
{
    public class AndroidSSSubmitRegisterResponse
    {
        public int DailyOrder { get; set; }
        public string SupplyNum { get; set; }
        public string Name { get; set; }
        public string Sex { get; set; }
    }
}
