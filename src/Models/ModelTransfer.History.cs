/*
 * Converts the history area's plasma status handling, archive migration and history records
 * between DTOs and page models. The DTO-to-model direction also converts the nested archive
 * through ArchiveTransfer. The model-to-DTO direction is Copy alone.
 */
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.History;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Web.Areas.ArchiveInfo.Models;
using CALNELIA.Web.Areas.History.Models;
using CALNELIA.Web.Areas.MigrateArchive.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        public static PlasmaStatusHandleModel PlasmaStatusHandleTransfer(PlasmaStatusHandleDTO dto)
        {
            var model = Copy<PlasmaStatusHandleModel>(dto);
            // Skipped when Copy gives null, so a null result never reads dto.Archive.
            if (model != null) model.Archive = ArchiveTransfer(dto.Archive);
            return model;
        }

        public static PlasmaStatusHandleDTO PlasmaStatusHandleTransfer(PlasmaStatusHandleModel model) => Copy<PlasmaStatusHandleDTO>(model);

        public static MigrateArchiveModel MigrateArchiveTransfer(MigrateArchiveDTO dto)
        {
            var model = Copy<MigrateArchiveModel>(dto);
            if (model != null) model.Archive = ArchiveTransfer(dto.Archive);
            return model;
        }

        public static MigrateArchiveDTO MigrateArchiveTransfer(MigrateArchiveModel model) => Copy<MigrateArchiveDTO>(model);

        /// <summary>
        /// Converts a sequence of migration DTOs one at a time through MigrateArchiveTransfer into
        /// a new list; the sequence itself must not be null.
        /// </summary>
        public static List<MigrateArchiveModel> MigrateArchiveModelTransfer(IEnumerable<MigrateArchiveDTO> dtos) => dtos.Select(MigrateArchiveTransfer).ToList();

        public static HistoryModel HistoryModelTransfer(HistoryDTO dto) => Copy<HistoryModel>(dto);
    }
}
