/*
 * View model for one vaccine injection record. It links an archive, a vaccine and an optional
 * appointment, and holds the dose, batch, producer and expiry details, the dates and the staff
 * involved. Nested Archive, Vaccine and Appointment models are carried for display.
 */
using System;
using System.Web;

using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Vaccine.Models
{
    public class InjectInfoModel
    {

        public DateTime AppointmentDate { get; set; }

        public Guid Id { get; set; }

        public Guid CreatorId { get; set; }

        /// <summary>
        /// Nullable, so a record can exist before anyone has updated it.
        /// </summary>
        public Guid? UpdaterId { get; set; }

        public Guid ArchiveId { get; set; }

        /// <summary>
        /// Nullable, so an injection record can exist without a linked appointment.
        /// </summary>
        public Guid? AppointmentId { get; set; }

        public Guid VaccineId { get; set; }

        public ImmunityType Type { get; set; }

        public int InjectTimes { get; set; }

        public float Dose { get; set; }

        public string Unit { get; set; }

        public string VaccineBatch { get; set; }

        public string Producer { get; set; }

        /// <summary>
        /// This expiry and BatchExpiredDate below are both nullable, so either may be absent.
        /// </summary>
        public DateTime? ExpiredDate { get; set; }

        public DateTime InjectDate { get; set; }

        public string Nurse { get; set; }

        public bool Strengthen { get; set; }

        public bool UntowardEffect { get; set; }

        public Regist.Models.ArchiveModel Archive { get; set; }

        public VaccineModel Vaccine { get; set; }

        public AppointmentModel Appointment { get; set; }

        public string BranchCode { get; set; }

        public int UserDefinedCount { get; set; }

        public string Doctor { get; set; }

        public string SuperviseNum { get; set; }

        public string Location { get; set; }

        public string Specification { get; set; }

        public DateTime? BatchExpiredDate { get; set; }

        /// <summary>
        /// Starts false through the initializer unless a caller sets it.
        /// </summary>
        public bool ShowDoctorInjectInfo { get; set; } = false;
    }
}
