/*
 * Converts the registration area's archives, recent photos and registrations from DTOs to page
 * models. RegistrationTransfer builds on ArchiveTransfer, and CollectingRecordsTransfer wraps one
 * RegistrationTransfer result in each collecting record.
 */
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        public static ArchiveModel ArchiveTransfer(this ArchiveDTO dto)
        {
            var model = Copy<ArchiveModel>(dto);
            if (model == null) return null;
            // The personal info is never left null: a missing one becomes an empty model, which
            // then receives the archive's PlasmaCard.
            model.PersonalInfo = Copy<PersonalInfoModel>(dto.PersonalInfo) ?? new PersonalInfoModel();
            model.PersonalInfo.PlasmaCard = dto.PlasmaCard;
            return model;
        }

        public static RecentPhotoModel RecentPhotoTransfer(RecentPhotoDTO dto)
        {
            return Copy<RecentPhotoModel>(dto);
        }

        public static RegistrationModel RegistrationTransfer(RegistrationDTO dto)
        {
            var model = Copy<RegistrationModel>(dto);
            // With no nested archive, an archive model that carries only the DTO's ArchiveId is
            // set instead.
            if (model != null) model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { Id = dto.ArchiveId };
            return model;
        }

        public static IList<CollectingRecordModel> CollectingRecordsTransfer(IEnumerable<RegistrationDTO> registrations)
        {
            return registrations.Select(r => new CollectingRecordModel { Registration = RegistrationTransfer(r) }).ToList();
        }
    }
}
