/*
 * Converts lab records between DTOs and page models: blood test results, SPEP results, HBsAg
 * antibody records and injections, and biological responses. Where a DTO carries an archive, the
 * model gets it through ArchiveTransfer. If that gives null, the model gets an archive model that
 * holds only the DTO's ArchiveId, so pages can still read Archive.Id.
 */
using CALNELIA.DTO.Plasma.Biological;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Models
{
    /// <summary>The lab pages' conversions.</summary>
    public static partial class ModelTransfer
    {
        public static BloodTestResultDTO BloodTestResultTransfer(BloodTestResultModel model)
        {
            var dto = Copy<BloodTestResultDTO>(model);
            dto.Consumables = BloodTestConsumablesTransfer(model.BloodTestConsumables);
            return dto;
        }

        /// <summary>The page's 合格/不合格 is the DTO's Qualified/Unqualified.</summary>
        public static BloodSpepModel BloodSpepTransfer(BloodSpepDTO dto)
        {
            var model = Copy<BloodSpepModel>(dto);
            // Any DTO result other than Qualified is shown as UnQualified on the page.
            model.SpepResult = dto.SpepResult == TestResultEnum.Qualified ? SpepResultEnum.Qualified : SpepResultEnum.UnQualified;
            model.Sample = dto.Sample == null ? null : BloodSampleTransfer(dto.Sample, true);
            // The archive comes from the converted sample, so it is null whenever the sample is.
            model.Archive = model.Sample?.Archive;
            return model;
        }

        public static BloodSpepDTO BloodSpepTransfer(BloodSpepModel model)
        {
            var dto = Copy<BloodSpepDTO>(model);
            // The reverse mapping works the same way: any page result other than Qualified is
            // stored as Unqualified.
            dto.SpepResult = model.SpepResult == SpepResultEnum.Qualified ? TestResultEnum.Qualified : TestResultEnum.Unqualified;
            return dto;
        }

        public static HBsAgAntibodyRecordModel HBsAgAntibodyRecordTransfer(HBsAgAntibodyRecordDto dto)
        {
            var model = Copy<HBsAgAntibodyRecordModel>(dto);
            model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { Id = dto.ArchiveId };
            return model;
        }

        public static HBsAgAntibodyRecordDto HBsAgAntibodyRecordTransfer(HBsAgAntibodyRecordModel model) => Copy<HBsAgAntibodyRecordDto>(model);

        public static HBsAgAntibodyInjectModel HBsAgAntibodyInjectTransfer(HBsAgAntibodyInjectDto dto)
        {
            var model = Copy<HBsAgAntibodyInjectModel>(dto);
            model.Archive = ArchiveTransfer(dto.ArchiveDto) ?? new ArchiveModel { Id = dto.ArchiveId };
            return model;
        }

        public static HBsAgAntibodyInjectDto HBsAgAntibodyInjectTransfer(HBsAgAntibodyInjectModel model) => Copy<HBsAgAntibodyInjectDto>(model);

        /// <summary>
        /// These are extension methods, so callers can also write dto.BiologicalResponseTransfer()
        /// or model.BiologicalResponseTransfer().
        /// </summary>
        public static BiologicalResponseModel BiologicalResponseTransfer(this BiologicalResponseDTO dto)
        {
            var model = Copy<BiologicalResponseModel>(dto);
            model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { Id = dto.ArchiveId };
            return model;
        }

        public static BiologicalResponseDTO BiologicalResponseTransfer(this BiologicalResponseModel model) => Copy<BiologicalResponseDTO>(model);
    }
}
