/*
 * Converts plasma boxes, quick-freeze records and warehouse in/out bills between DTOs and page
 * models. Bills convert each box through PackageTransfer, which converts its bags and samples in
 * turn. On the way in, samples always pass through the archive-aware BloodSampleTransfer; on the
 * way out they are copied flat. Which bags a box shows is chosen by the caller, since the bag list
 * is an argument rather than read from the box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.Warehouse;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.WarehouseMgmt.Models;

namespace CALNELIA.Web.Models
{
    /// <summary>The weighing, packing and warehouse pages' conversions.</summary>
    public static partial class ModelTransfer
    {
        public static PlasmaModel PlasmaTransfer(PlasmaDTO dto) => PlasmaTransfer(dto, true, false);

        /// <summary>The box with the bags given (with their registrations when withRegistration) and its samples; isNeedDispaly: with the
        /// counts of its items.</summary>
        public static PackageModel PackageTransfer(PackageDTO dto, IList<PlasmaDTO> plasmas, bool withRegistration, bool isNeedDispaly)
        {
            var model = Copy<PackageModel>(dto);
            // Bags come from the argument, not from dto.Plasma. A null argument leaves Plasmas
            // null.
            model.Plasmas = plasmas?.Select(p => PlasmaTransfer(p, withRegistration, false)).ToList();
            // withRegistration is passed on as BloodSampleTransfer's withArchive flag.
            model.BloodSamples = dto.BloodSamples?.Select(s => s.BloodSampleTransfer(withRegistration)).ToList();
            if (isNeedDispaly)
            {
                // The counts read the DTO's own lists, so a box shown without its bags still
                // counts them. For example, a box holding 12 bags but passed null plasmas gets
                // Plasmas null and PlasmaCount 12.
                model.PlasmaCount = dto.Plasma?.Count ?? 0;
                model.BloodSampleCount = dto.BloodSamples?.Count ?? 0;
            }
            return model;
        }

        /// <summary>
        /// A null Plasma list becomes empty, so Plasmas comes out empty rather than null.
        /// </summary>
        public static PackageModel PackageTransfer(PackageDTO dto) => PackageTransfer(dto, dto.Plasma ?? new List<PlasmaDTO>(), true, false);

        /// <summary>The box page's model: the box with the bags and samples given, the current ones chosen.</summary>
        public static PackageDisplayModel PackageTransfer(PackageDTO dto, Guid? plasmaId, Guid? bloodSampleId, IList<PlasmaDTO> plasmas, IList<BloodSampleDTO> samples)
        {
            var model = Copy<PackageDisplayModel>(dto);
            // Both lists come from the arguments; the box's own lists are not read.
            model.Plasmas = plasmas?.Select(PlasmaTransfer).ToList();
            model.BloodSamples = samples?.Select(s => s.BloodSampleTransfer(true)).ToList();
            model.CurrentPlasmaId = plasmaId;
            model.CurrentBloodSampleId = bloodSampleId;
            model.IsSample = dto.Type == Utility.Enum.WarehouseOutTypeEnum.Sample;
            return model;
        }

        public static PackageDTO PackageTransfer(PackageModel model)
        {
            var dto = Copy<PackageDTO>(model);
            dto.Plasma = model.Plasmas?.Select(PlasmaTransfer).ToList();
            // Samples are copied property by property only. They skip the revisit/registration DTO
            // choice and the ArchiveId mapping done by the model-to-DTO BloodSampleTransfer.
            dto.BloodSamples = model.BloodSamples?.Select(s => Copy<BloodSampleDTO>(s)).ToList();
            return dto;
        }

        public static QuickFreezeInfoModel QuickFreezeInfoTransfer(QuickFreezeDTO dto)
        {
            var model = Copy<QuickFreezeInfoModel>(dto);
            // A missing registration becomes one with an empty archive, and SupplyNum then stays
            // null.
            model.Registration = RegistrationTransfer(dto.Registration) ?? new RegistrationModel { Archive = new ArchiveModel() };
            model.SupplyNum = dto.Registration?.SupplyNum;
            return model;
        }

        /// <summary>The bill with its boxes (with their bags when withPlasmas).</summary>
        public static WarehouseInModel WarehouseInTransfer(WarehouseInDTO dto, bool withPlasmas = false)
        {
            var model = Copy<WarehouseInModel>(dto);
            // Boxes always get their samples with archives and their counts, but get their bags
            // only when withPlasmas is true. A null box list gives an empty Packages.
            model.Packages = (dto.Packages ?? new List<PackageDTO>()).Select(p => PackageTransfer(p, withPlasmas ? p.Plasma : null, true, true)).ToList();
            return model;
        }

        public static WarehouseInDTO WarehouseInTransfer(WarehouseInModel model)
        {
            var dto = Copy<WarehouseInDTO>(model);
            dto.Packages = model.Packages?.Select(PackageTransfer).ToList();
            return dto;
        }

        /// <summary>The bill with its boxes (with their bags when withPlasmas) and samples.</summary>
        public static WarehouseOutModel WarehouseOutTransfer(WarehouseOutDTO dto, bool withPlasmas)
        {
            var model = Copy<WarehouseOutModel>(dto);
            model.Packages = (dto.Packages ?? new List<PackageDTO>()).Select(p => PackageTransfer(p, withPlasmas ? p.Plasma : null, true, true)).ToList();
            model.BloodSamples = (dto.BloodSamples ?? new List<BloodSampleDTO>()).Select(s => s.BloodSampleTransfer(true)).ToList();
            return model;
        }

        public static WarehouseOutDTO WarehouseOutTransfer(WarehouseOutModel model)
        {
            var dto = Copy<WarehouseOutDTO>(model);
            // Each box goes back through the model-to-DTO PackageTransfer. Unlike the inbound
            // direction, null lists stay null here.
            dto.Packages = model.Packages?.Select(PackageTransfer).ToList();
            dto.BloodSamples = model.BloodSamples?.Select(s => Copy<BloodSampleDTO>(s)).ToList();
            return dto;
        }
    }
}
