/*
 * Converts the collecting pages' plasma, unqualified-archive handling, unqualified-plasma handling
 * and scrap records between DTOs and page models. Most conversions start from Copy and then set
 * the links by hand. On the way to a DTO, a nested object is reduced to its Id as a foreign key.
 * On the way to a model, a nested DTO is rebuilt through ArchiveTransfer or PlasmaTransfer.
 */
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.Biological;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.ScrapPlasma;
using CALNELIA.Web.Areas.Collecting.Models;

namespace CALNELIA.Web.Models
{
    /// <summary>The collecting pages' conversions.</summary>
    public static partial class ModelTransfer
    {
        public static PlasmaDTO PlasmaTransfer(PlasmaModel model)
        {
            var dto = Copy<PlasmaDTO>(model);
            // The registration reaches the DTO only as RegistrationId, and only when the model
            // carries a Registration.
            if (model.Registration != null) dto.RegistrationId = model.Registration.Id;
            return dto;
        }

        public static UnqualifiedArchiveHandleResponseModel UnqualifiedArchiveHandleResponseTransfer(UnqualifiedArchiveHandleResponseDto dto)
        {
            var model = Copy<UnqualifiedArchiveHandleResponseModel>(dto);
            model.Archive = ArchiveTransfer(dto.Archive);
            return model;
        }

        public static UnqualifiedArchiveHandleResponseDto UnqualifiedArchiveHandleResponseTransfer(UnqualifiedArchiveHandleResponseModel model)
        {
            var dto = Copy<UnqualifiedArchiveHandleResponseDto>(model);
            // An ArchiveId already set on the DTO is kept; only an empty one is filled from the
            // nested Archive.
            if (dto.ArchiveId == System.Guid.Empty && model.Archive != null) dto.ArchiveId = model.Archive.Id;
            return dto;
        }

        /// <summary>
        /// The collection date becomes text in yyyy-MM-dd form, and HavePlasms is fixed at 1 for
        /// every row built from a response DTO.
        /// </summary>
        public static PlasmaHandleList UnqualifiedPlasmaHandleResponseTransfer(UnqualifiedPlasmaHandleResponseDto dto) => new PlasmaHandleList
        {
            ResponseId = dto.Id, PlasmaId = dto.PlasmaId, SupplySn = dto.SupplySn, DateCollected = dto.DateCollected.ToString("yyyy-MM-dd"),
            UnqualifiedPlasmaReason = dto.UnqualifiedPlasmaReason, UnqualifiedArchiveId = dto.UnqualifiedArchiveId, HavePlasms = 1
        };

        /// <summary>
        /// The way back sets only the ids and the reason; SupplySn, the date text and HavePlasms
        /// are not passed on.
        /// </summary>
        public static UnqualifiedPlasmaHandleResponseDto UnqualifiedPlasmaHandleResponseTransfer(PlasmaHandleList model) => new UnqualifiedPlasmaHandleResponseDto
        {
            Id = model.ResponseId, PlasmaId = model.PlasmaId, UnqualifiedPlasmaReason = model.UnqualifiedPlasmaReason, UnqualifiedArchiveId = model.UnqualifiedArchiveId
        };

        public static ScrapPlasmaModel ScrapPlasmaRecordTransfer(ScrapPlasmaRecordDTO dto)
        {
            var model = Copy<ScrapPlasmaModel>(dto);
            // The plasma is converted with its registration, and its bag weight is not editable;
            // AlreadyScrapped is true for every model built from a scrap record DTO.
            model.Plasma = dto.Plasma == null ? null : PlasmaTransfer(dto.Plasma, true, false);
            model.AlreadyScrapped = true;
            return model;
        }

        public static IList<ScrapPlasmaModel> ScrapPlasmaRecordsTransfer(IList<ScrapPlasmaRecordDTO> dtos) => dtos.Select(ScrapPlasmaRecordTransfer).ToList();
    }
}
