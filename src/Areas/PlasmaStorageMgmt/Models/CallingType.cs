/*
 * Tells a caller which kind of operation it is running: edit, create or delete.
 */
namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Models
{
    public enum CallingType
    {
        Edit = 0, Create = 1, Delete = 2
    }
}
