/*
 * Converts the other areas' records that the registration screen shows from DTOs to page models:
 * exam records, X-ray and electrocardiogram records, medical records, quick check results, blood
 * samples and test results, appointments, plasma, injections and TCU tests. Each method starts
 * from Copy and returns null when Copy gives null. It then links the nested registration, archive,
 * sample or vaccine through the other conversions of ModelTransfer. X-ray, electrocardiogram and
 * medical records can be modified only when their Created date equals the current day.
 */
using System;
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;
using CALNELIA.DTO.Plasma.TCU;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Areas.QuickCheckResultMgmt.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Areas.TCUTest.Models;
using CALNELIA.Web.Areas.Vaccine.Models;

namespace CALNELIA.Web.Models
{
    /// <summary>The records the registration screen shows of the other areas.</summary>
    public static partial class ModelTransfer
    {
        public static PhysicalExamRecordModel PhysicalExamRecordTransfer(PhysicalExamRecordDTO dto, bool isEdit)
        {
            var model = Copy<PhysicalExamRecordModel>(dto);
            if (model == null) return null;
            model.IsEdit = isEdit;
            // The registration is converted in full, including its archive, through
            // RegistrationTransfer.
            model.Registration = RegistrationTransfer(dto.Registration);
            return model;
        }

        public static XRayRecordModel XRayTransfer(XRayRecordDTO dto)
        {
            var model = Copy<XRayRecordModel>(dto);
            if (model == null) return null;
            model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { Id = dto.ArchiveId };
            // Compares dates on the local clock: a record created at 23:59 gives true until
            // midnight and false from then on.
            model.CanModify = dto.Created.Date == DateTime.Today;
            return model;
        }

        public static ElectrocardiogramModel ElectrocardiogramTransfer(ElectrocardiogramDto dto)
        {
            var model = Copy<ElectrocardiogramModel>(dto);
            if (model == null) return null;
            model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { Id = dto.ArchiveId };
            // The same rule as for X-ray records: only records created today can be modified.
            model.CanModify = dto.Created.Date == DateTime.Today;
            return model;
        }

        public static MedicalRecordModel MedicalRecordTransfer(MedicalRecordDTO dto, bool isCreating)
        {
            var model = Copy<MedicalRecordModel>(dto);
            if (model == null) return null;
            model.IsCreating = isCreating;
            model.StatusEnum = dto.Status;
            model.CreatedOrgName = dto.CreatedOrgid;
            model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { Id = dto.ArchiveId };
            // Each sub-record is built by hand, and its Update member takes the sub-record DTO's
            // Updated time; SubMedicalRecords must not be null.
            model.SubMedicalRecords = dto.SubMedicalRecords.Select(s => new SubMedicalRecordModel
            {
                Id = s.Id, MedicalRecorId = s.MedicalRecorId, Question = s.Question, Result = s.Result, Update = s.Updated
            }).ToList();
            model.CanModify = dto.Created.Date == DateTime.Today;
            return model;
        }

        public static QuickCheckResultModel QuickCheckResultTransfer(QuickCheckResultDto dto)
        {
            var model = Copy<QuickCheckResultModel>(dto);
            if (model == null) return null;
            // A null sample stays null; otherwise the two-argument BloodSampleTransfer is called
            // with true.
            model.Sample = dto.Sample == null ? null : BloodSampleTransfer(dto.Sample, true);
            model.BloodTestConsumables = BloodTestConsumablesTransfer(dto.Consumables);
            return model;
        }

        public static BloodSampleModel BloodSampleTransfer(BloodSampleDTO dto)
        {
            var model = Copy<BloodSampleModel>(dto);
            // The archive id moves from the DTO's Archiveid to the model's ArchiveId.
            if (model != null) model.ArchiveId = dto.Archiveid;
            return model;
        }

        public static BloodTestResultModel BloodTestResultTransfer(BloodTestResultDTO dto, bool isEdit)
        {
            var model = Copy<BloodTestResultModel>(dto);
            if (model == null) return null;
            model.IsEdit = isEdit;
            model.Sample = dto.Sample == null ? null : BloodSampleTransfer(dto.Sample, true);
            return model;
        }

        public static AppointmentModel AppointmentTransfer(AppointmentDTO dto)
        {
            var model = Copy<AppointmentModel>(dto);
            if (model == null) return null;
            model.Archive = ArchiveTransfer(dto.Archive);
            // The vaccine is produced by Copy alone, with no nested conversion.
            model.Vaccine = Copy<VaccineModel>(dto.Vaccine);
            return model;
        }

        public static PlasmaModel PlasmaTransfer(PlasmaDTO dto, bool withRegistration, bool allowEditWeighPlasmaBag = false)
        {
            var model = Copy<PlasmaModel>(dto);
            if (model == null) return null;
            // The registration is converted only when asked; the collecting reaction is always
            // converted without its registration.
            if (withRegistration) model.Registration = RegistrationTransfer(dto.Registration);
            if (dto.CollectingReaction != null) model.CollectingReaction = CollectingReactionTransfer(dto.CollectingReaction, false);
            // The flag is stored on the model exactly as passed; it is false by default.
            model.AllowEditWeighPlasmaBag = allowEditWeighPlasmaBag;
            return model;
        }

        public static InjectInfoModel InjectInfoTransfer(InjectInfoDTO dto)
        {
            var model = Copy<InjectInfoModel>(dto);
            if (model == null) return null;
            model.Archive = ArchiveTransfer(dto.ArchiveDto);
            model.Vaccine = Copy<VaccineModel>(dto.VaccineDto);
            return model;
        }

        public static TCUTestModel TCUTestTransfer(TCUTestDto dto)
        {
            var model = Copy<TCUTestModel>(dto);
            // Gets the converted archive, or an archive model with only the DTO's ArchiveId when
            // there is none.
            if (model != null) model.Archive = ArchiveTransfer(dto.Archive) ?? new ArchiveModel { Id = dto.ArchiveId };
            return model;
        }
    }
}
