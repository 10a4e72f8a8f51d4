/*
 * Finds a donor archive's most recent unhandled vaccination appointment and returns it as an
 * AppointmentDTO, opening a new context for each call.
 */
using System;
using System.Linq;
using CALNELIA.DTO.Plasma.Vaccine;

namespace CALNELIA.Service.Plasma
{
    public partial interface IAppointmentService
    {
        AppointmentDTO GetAppointmentByArchiveId(Guid archiveId);
    }

    /// <summary>The donors' vaccination appointments.</summary>
    public partial class AppointmentService : ServiceBase, IAppointmentService
    {
        public AppointmentService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest appointment that is not handled yet; null when none.</summary>
        public AppointmentDTO GetAppointmentByArchiveId(Guid archiveId)
        {
            // Appointments with HandleFlag set are skipped, and sorting by AppointmentDate
            // descending makes FirstOrDefault take the latest one left; CopyTo then fills a new
            // AppointmentDTO from it.
            using (var db = NewContext())
                return db.Appointments.Where(a => a.ArchiveId == archiveId && !a.HandleFlag).OrderByDescending(a => a.AppointmentDate)
                    .FirstOrDefault().CopyTo(new AppointmentDTO());
        }
    }
}
