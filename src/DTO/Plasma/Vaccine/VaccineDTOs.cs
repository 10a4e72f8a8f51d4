/*
 * Carries immunization data: an appointment books an archive for a vaccine at a date, and an
 * injection records the dose given, and can point back to its appointment through AppointmentId.
 * Both repeat the vaccine's type, dose and unit, and nest the archive and vaccine DTOs.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Vaccine
{
    public class AppointmentDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public Guid VaccineId { get; set; }
        public ImmunityType Type { get; set; }
        /// <summary>
        /// Dose is a float whose meaning depends on the Unit string beside it.
        /// </summary>
        public float Dose { get; set; }
        public string Unit { get; set; }
        public string Creator { get; set; }
        public bool HandleFlag { get; set; }
        public string BranchCode { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public PersonalInfo.ArchiveDTO Archive { get; set; }
        public VaccineDTO Vaccine { get; set; }
    }

    public class InjectInfoDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// Nullable, so an injection can be recorded with no appointment behind it.
        /// </summary>
        public Guid? AppointmentId { get; set; }
        public Guid VaccineId { get; set; }
        public ImmunityType Type { get; set; }
        public int InjectTimes { get; set; }
        public float Dose { get; set; }
        public string Unit { get; set; }
        public string VaccineBatch { get; set; }
        public string Producer { get; set; }
        public string Specification { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public DateTime? BatchExpiredDate { get; set; }
        public DateTime InjectDate { get; set; }
        public string Nurse { get; set; }
        public string Doctor { get; set; }
        public bool Strengthen { get; set; }
        public bool UntowardEffect { get; set; }
        public string BranchCode { get; set; }
        public string SuperviseNum { get; set; }
        public string Location { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
        /// <summary>
        /// Named ArchiveDto and VaccineDto here but Archive and Vaccine in AppointmentDTO, so
        /// mapping code must use each class's own property names.
        /// </summary>
        public PersonalInfo.ArchiveDTO ArchiveDto { get; set; }
        public VaccineDTO VaccineDto { get; set; }
    }
}
