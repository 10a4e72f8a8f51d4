/*
 * Plain data bag of four strings with lower-case property names: an ID number, a value, a name and
 * a branch code.
 */
namespace CALNELIA.Web.Areas.Regist.Models
{
    public class CallingModel
    {
        public string idNum { get; set; }

        public string value { get; set; }

        public string name { get; set; }

        public string branchCode { get; set; }
    }
}
