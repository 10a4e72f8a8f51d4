using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.Vaccine;

namespace CALNELIA.Service.Plasma
{
    public partial interface IAppointmentService
    {
        IList<AppointmentDTO> GetAppointments(Guid archiveId);
    }

    public partial class AppointmentService
    {
        /// <summary>The archive's appointments, the latest first.</summary>
        public IList<AppointmentDTO> GetAppointments(Guid archiveId)
        {
            using (var db = NewContext())
                return db.Appointments.Where(e => e.ArchiveId == archiveId).OrderByDescending(e => e.AppointmentDate).ToList()
                    .Select(e => e.CopyTo(new AppointmentDTO())).ToList();
        }
    }
}
