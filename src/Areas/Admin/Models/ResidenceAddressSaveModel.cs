/*
 * Carries a parent name and a single Values string posted for saving.
 */
namespace CALNELIA.Web.Areas.Admin.Models
{
    public class ResidenceAddressSaveModel
    {
        public string ParentName{ get; set; }

        public string Values{ get; set; }
    }
}
