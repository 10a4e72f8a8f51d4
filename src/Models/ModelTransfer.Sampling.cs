/*
 * Converts blood-sample, HB, quick-check, consumables and temp-sample data between service DTOs
 * and page models. Each conversion starts from the shared Copy and then fills by hand what Copy
 * cannot: nested archives, the latest test result, and the DTO subtype chosen for saving. Inbound
 * models get a placeholder archive whenever none is converted, so views can read
 * Archive.PersonalInfo without null checks. Sample conversions for boxes, bills and temp samples
 * go through the archive-aware BloodSampleTransfer overload.
 */
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;
using CALNELIA.DTO.Plasma.RevisitSampleManage;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.QuickCheckResultMgmt.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.RevisitSampleManage.Models;
using CALNELIA.Web.Areas.Sampling.Models;

namespace CALNELIA.Web.Models
{
    /// <summary>The blood-sample, HB, quick-check and revisit-sample pages' conversions.</summary>
    public static partial class ModelTransfer
    {
        /// <summary>The sample with its archive (an empty one when the DTO has none) and its latest test.</summary>
        public static BloodSampleModel BloodSampleTransfer(this BloodSampleDTO dto, bool withArchive)
        {
            // A null result is passed on before any of dto's members are read.
            var model = BloodSampleTransfer(dto);
            if (model == null) return null;
            // When withArchive is false, dto.Archive is ignored and the placeholder keeps only the
            // archive Id. Name, IDNum, PlasmaCard and MobilePhone below are then read from that
            // empty archive.
            model.Archive = (withArchive ? ArchiveTransfer(dto.Archive) : null) ?? new ArchiveModel { Id = dto.Archiveid, PersonalInfo = new PersonalInfoModel() };
            model.Name = model.Archive.PersonalInfo.Name;
            model.IDNum = model.Archive.PersonalInfo.IDNum;
            model.PlasmaCard = model.Archive.PlasmaCard;
            model.MobilePhone = model.Archive.MobilePhone;
            // Only the last item in list order is taken, and a null list gives a null argument.
            model.BloodTestResult = BloodTestResultTransfer(dto.BloodTestResults?.LastOrDefault(), false);
            return model;
        }

        public static BloodSampleModel BloodSpepSampleTransfer(BloodSampleDTO dto) => BloodSampleTransfer(dto, true);

        /// <summary>A revisit sample becomes a BloodSampleRevisitDTO, a sample of a registration a BloodSampleRegistDTO.</summary>
        public static BloodSampleDTO BloodSampleTransfer(BloodSampleModel model)
        {
            // Only BloodSampleDisplayModel carries a registration. Any other model, and
            // Guid.Empty, count as none.
            var registrationId = (model as BloodSampleDisplayModel)?.RegistrationId;
            if (registrationId == System.Guid.Empty) registrationId = null;
            // Revisit wins: a revisit sample with a registration still becomes a
            // BloodSampleRevisitDTO, though it also gets the RegistrationId below. model must not
            // be null.
            var dto = model.SampleType == SampleTypeEnum.Revisit ? (BloodSampleDTO)Copy<BloodSampleRevisitDTO>(model)
                : registrationId.HasValue ? Copy<BloodSampleRegistDTO>(model) : Copy<BloodSampleDTO>(model);
            dto.Archiveid = model.ArchiveId;
            dto.RegistrationId = registrationId;
            return dto;
        }

        public static BatchReceiveSampleDTO BatchReceiveSampleTransfer(BatchReceiveSampleModel model)
        {
            var dto = Copy<BatchReceiveSampleDTO>(model);
            // A null list becomes empty, so dto.BloodSamples is never null. Each item goes through
            // the model-to-DTO BloodSampleTransfer above.
            dto.BloodSamples = (model.BloodSamples ?? new BloodSampleModel[0]).Select(BloodSampleTransfer).ToList();
            return dto;
        }

        public static BloodSampleHBModel BloodSampleHbTransfer(this BloodSampleHBDTO dto)
        {
            var model = Copy<BloodSampleHBModel>(dto);
            // Unlike the blood-sample fallback, this placeholder archive has no Id.
            model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { PersonalInfo = new PersonalInfoModel() };
            model.PlasmaCard = model.Archive.PlasmaCard;
            model.IdNum = model.Archive.PersonalInfo.IDNum;
            return model;
        }

        public static BloodSampleHBDTO BloodSampleHbTransfer(this BloodSampleHBModel model) => Copy<BloodSampleHBDTO>(model);

        public static QuickCheckResultDto QuickCheckResultTransfer(QuickCheckResultModel model) => Copy<QuickCheckResultDto>(model);

        public static BloodTestConsumablesModel BloodTestConsumablesTransfer(BloodTestConsumablesDTO dto) => Copy<BloodTestConsumablesModel>(dto);

        public static BloodTestConsumablesDTO BloodTestConsumablesTransfer(BloodTestConsumablesModel model) => Copy<BloodTestConsumablesDTO>(model);

        public static TempBloodSampleModel TempBloodSampleModelTransfer(TempBloodSampleDTO dto)
        {
            var model = Copy<TempBloodSampleModel>(dto);
            model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { PersonalInfo = new PersonalInfoModel() };
            model.Sample = dto.Sample == null ? null : BloodSampleTransfer(dto.Sample, true);
            return model;
        }
    }
}
