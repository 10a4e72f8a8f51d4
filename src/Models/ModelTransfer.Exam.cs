/*
 * Converts the physical examination area's records between DTOs and page models: medical, X-ray
 * and electrocardiogram records, plasma status changes, collecting reactions and their follow-ups,
 * and exam records. Model-to-DTO conversions reduce a nested Archive or Registration to its id.
 * Several DTO-to-model conversions rebuild the nested models through RegistrationTransfer,
 * ArchiveTransfer and the exam record conversions in ModelTransfer.Registration.
 */
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        /// <summary>
        /// Every record in the list is converted with isCreating false.
        /// </summary>
        public static IList<MedicalRecordModel> MedicalRecordsTransfer(IList<MedicalRecordDTO> dtos) =>
            dtos.Select(d => MedicalRecordTransfer(d, false)).ToList();

        public static XRayRecordDTO XRayTransfer(XRayRecordModel model)
        {
            var dto = Copy<XRayRecordDTO>(model);
            // Without an Archive, the ArchiveId becomes Guid.Empty.
            dto.ArchiveId = model.Archive?.Id ?? default;
            return dto;
        }

        public static ElectrocardiogramDto ElectrocardiogramTransfer(ElectrocardiogramModel model)
        {
            var dto = Copy<ElectrocardiogramDto>(model);
            dto.ArchiveId = model.Archive?.Id ?? default;
            return dto;
        }

        public static ModifiedPlasmaStatusModel ModifiedPlasmaStatusTransfer(ModifiedPlasmaStatusDTO dto)
        {
            var model = Copy<ModifiedPlasmaStatusModel>(dto);
            if (model == null) return null;
            // When RegistrationTransfer gives null, a new registration with an empty archive is
            // used, so the page can still read Registration.Archive; Archive then refers to that
            // same archive object.
            model.Registration = RegistrationTransfer(dto.Registration) ?? new RegistrationModel { Archive = new ArchiveModel() };
            model.Archive = model.Registration.Archive;
            return model;
        }

        public static CollectingReactionModel CollectingReactionTransfer(CollectingReactionDTO dto, bool withRegistration)
        {
            var model = Copy<CollectingReactionModel>(dto);
            // The registration is converted only on request; PlasmaTransfer passes false here.
            if (withRegistration) model.Registration = RegistrationTransfer(dto.Registration);
            // Titles are joined with the enumeration comma 、, so the titles A and B give "A、B".
            // Both item lists must be non-null.
            model.ReactionItem = string.Join("、", dto.CollectingReactionItems.Select(i => i.ReactionTitle));
            model.HandlingItem = string.Join("、", dto.CollectingReactionHandlingItems.Select(i => i.HandlingTitle));
            return model;
        }

        public static CollectingReactionDTO CollectingReactionTransfer(CollectingReactionModel model) => Copy<CollectingReactionDTO>(model);

        public static CollectingReactionFollowRecordModel CollectingReactionFollowRecordTransfer(CollectingReactionFollowRecordDTO dto) =>
            Copy<CollectingReactionFollowRecordModel>(dto);

        public static CollectingReactionFollowRecordDTO CollectingReactionFollowRecordTransfer(CollectingReactionFollowRecordModel model) =>
            Copy<CollectingReactionFollowRecordDTO>(model);

        /// <summary>
        /// The last exam record is converted with isEdit false and the current one with isEdit
        /// true.
        /// </summary>
        public static PhysicalExamInfoEditModel PhysicalExamInfoEditTransfer(PhysicalExamInfoEditDTO dto) => new PhysicalExamInfoEditModel
        {
            Archive = ArchiveTransfer(dto.Archive),
            CurrentRegistration = RegistrationTransfer(dto.CurrentRegistration),
            LastRecord = PhysicalExamRecordTransfer(dto.LastRecord, false),
            CurrentRecord = PhysicalExamRecordTransfer(dto.CurrentRecord, true),
        };

        public static PhysicalExamRecordDTO PhysicalExamRecordTransfer(PhysicalExamRecordModel model)
        {
            var dto = Copy<PhysicalExamRecordDTO>(model);
            // Only the registration's Id goes to the DTO, inside a new RegistrationDTO.
            if (model.Registration != null) dto.Registration = new RegistrationDTO { Id = model.Registration.Id };
            return dto;
        }
    }
}
