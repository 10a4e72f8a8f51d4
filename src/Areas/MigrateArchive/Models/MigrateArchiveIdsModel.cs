/*
 * Gives the migration Create action its own lookup type. IdNum, PlasmaCard and Valid all come from
 * IdsModel.
 */
using CALNELIA.Web.Models;
using System.Web;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.MigrateArchive.Models
{
    public class MigrateArchiveIdsModel : IdsModel
    {
        public MigrateArchiveIdsModel() : base()
        {
        }
    }
}
