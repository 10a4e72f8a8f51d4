/*
 * Converts vaccination, plasma-card, canteen, delivery and face-record data between DTOs and page
 * models. Each conversion copies matching properties, then converts the nested registration,
 * archive or discern record separately.
 */
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.CanteenDiningManage;
using CALNELIA.DTO.Plasma.Card;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Web.Areas.CanteenDiningManage.Models;
using CALNELIA.Web.Areas.Card.Models;
using CALNELIA.Web.Areas.FaceRecord.Models;
using CALNELIA.Web.Areas.Vaccine.Models;

namespace CALNELIA.Web.Models
{
    /// <summary>Vaccination, card, canteen and face-record pages.</summary>
    public static partial class ModelTransfer
    {
        /// <summary>
        /// A null sequence throws. Each item goes through AppointmentTransfer.
        /// </summary>
        public static IList<AppointmentModel> AppointmentsTransfer(IEnumerable<AppointmentDTO> dtos) => dtos.Select(AppointmentTransfer).ToList();

        public static InjectInfoDTO InjectInfoTransfer(InjectInfoModel model) => Copy<InjectInfoDTO>(model);

        public static CanteenModel CanteenTransfer(CanteenDto dto)
        {
            var model = Copy<CanteenModel>(dto);
            // A null DTO yields a null model, and the registration is read only after that check.
            if (model != null) model.Registration = RegistrationTransfer(dto.Registration);
            return model;
        }

        public static DeliverRecordModel DeliverRecordTransfer(DeliverRecordDTO dto)
        {
            var model = Copy<DeliverRecordModel>(dto);
            // dto must not be null: Copy returns null for it, and dto.Archive is then read.
            model.Archive = ArchiveTransfer(dto.Archive);
            // PersonalInfo is null when the archive converts to null.
            model.PersonalInfo = model.Archive?.PersonalInfo;
            return model;
        }

        public static PlasmaCardRecordModel PlasmaCardRecordTransfer(PlasmaCardRecordDTO dto)
        {
            var model = Copy<PlasmaCardRecordModel>(dto);
            model.Archive = ArchiveTransfer(dto.Archive);
            return model;
        }

        public static PlasmaCardRecordDTO PlasmaCardRecordTransfer(PlasmaCardRecordModel model) => Copy<PlasmaCardRecordDTO>(model);

        public static FaceRecordModel FaceRecordTransfer(FaceRecordDTO dto)
        {
            var model = Copy<FaceRecordModel>(dto);
            // Discern is copied flat, and is null when the DTO has none.
            model.Discern = Copy<FaceDiscernRecordModel>(dto.Discern);
            return model;
        }
    }
}
