/*
 * Serves vaccine appointments, joining them to donor archives through ArchiveService.Search and to
 * vaccines through the dictionary from VaccineService.All. ToDto is the single mapping point: it
 * attaches the archive when one is given and looks up the vaccine by id. Every method opens its
 * own context and maps after ToList, so the dictionary lookups and copies happen in memory. Writes
 * stamp the timestamps themselves and keep donor, creator and handling fields out of updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service.Interface;

namespace CALNELIA.Service.Plasma
{
    public partial interface IAppointmentService
    {
        IList<AppointmentDTO> GetAppointment(DateTime from, DateTime to, string crteria, int offset, int limit, out int total,
            string station, int? plasmaType, string plasmaCard);
        AppointmentDTO GetAppointment(Guid id);
        IList<AppointmentDTO> GetAppointments(Guid archiveId);
        AppointmentDTO AddAppointment(AppointmentDTO dto);
        bool Update(AppointmentDTO dto);
    }

    public partial class AppointmentService
    {
        /// <summary>
        /// `a` may be null, as GetAppointments passes it; Archive then stays null. TryGetValue
        /// leaves vaccine null for an unknown id, so an appointment whose vaccine is absent still
        /// maps, just without Vaccine.
        /// </summary>
        private static AppointmentDTO ToDto(Appointment e, Archive a, IDictionary<Guid, VaccineDTO> vaccines)
        {
            var dto = e.CopyTo(new AppointmentDTO());
            // Passing false to ArchiveService.ToDto leaves out the fingerprint list.
            dto.Archive = a == null ? null : ArchiveService.ToDto(a, false);
            vaccines.TryGetValue(e.VaccineId, out var vaccine);
            dto.Vaccine = vaccine;
            return dto;
        }

        /// <summary>One page of the appointments for from..to of the matching archives (of the plasma type and
        /// IC card when given), by date.</summary>
        public IList<AppointmentDTO> GetAppointment(DateTime from, DateTime to, string crteria, int offset, int limit, out int total,
            string station, int? plasmaType, string plasmaCard)
        {
            using (var db = NewContext())
            {
                // The join with Search applies the text, IC card and station filters, and the date
                // range is inclusive at both ends. PersonalInfo is projected next to the archive
                // so it is read in the same query.
                var q = from e in db.Appointments
                        join a in ArchiveService.Search(db, crteria, plasmaCard, station) on e.ArchiveId equals a.Id
                        where e.AppointmentDate >= @from && e.AppointmentDate <= to
                        select new { e, a, a.PersonalInfo };
                if (plasmaType.HasValue)
                {
                    // The value is copied into a local so the query compares against a plain int.
                    var type = plasmaType.Value;
                    q = q.Where(x => x.a.PlasmaType == type);
                }
                // The count is taken after every filter and before paging.
                total = q.Count();
                // All vaccines are loaded once per call and then looked up by id for each row of
                // the page.
                var vaccines = VaccineService.All(db);
                // Ordered by appointment date, then offset is a page index: offset 0 with limit 10
                // gives the first 10 appointments.
                return q.OrderBy(x => x.e.AppointmentDate).Skip(offset * limit).Take(limit).ToList().Select(x => ToDto(x.e, x.a, vaccines)).ToList();
            }
        }

        /// <summary>The appointment with its archive and vaccine; NotFoundException when there is none.</summary>
        public AppointmentDTO GetAppointment(Guid id)
        {
            using (var db = NewContext())
            {
                // `?? throw` turns a missing id into NotFoundException carrying the id text.
                var e = db.Appointments.FirstOrDefault(x => x.Id == id) ?? throw new Utility.Exception.NotFoundException(id.ToString());
                // PersonalInfo is included because ArchiveService.ToDto reads it; when no archive
                // matches, the DTO simply has no Archive.
                return ToDto(e, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == e.ArchiveId), VaccineService.All(db));
            }
        }

        /// <summary>The archive's appointments, the latest first.</summary>
        public IList<AppointmentDTO> GetAppointments(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var vaccines = VaccineService.All(db);
                // The archive is not attached, since the caller already knows which archive it
                // asked for.
                return db.Appointments.Where(e => e.ArchiveId == archiveId).OrderByDescending(e => e.AppointmentDate).ToList()
                    .Select(e => ToDto(e, null, vaccines)).ToList();
            }
        }

        public AppointmentDTO AddAppointment(AppointmentDTO dto)
        {
            using (var db = NewContext())
            {
                var e = dto.CopyTo(new Appointment());
                e.Id = Guid.NewGuid();
                // A new appointment always starts unhandled, and Created and Updated share one
                // instant.
                e.HandleFlag = false;
                e.Created = e.Updated = DateTime.Now;
                db.Appointments.Add(e);
                db.SaveChanges();
                // The returned DTO is a plain copy with the new Id; it has no Archive or Vaccine
                // attached.
                return e.CopyTo(new AppointmentDTO());
            }
        }

        /// <summary>Saves the date, vaccine, type, dose, unit and branch (not the donor or the creator).</summary>
        public bool Update(AppointmentDTO dto)
        {
            using (var db = NewContext())
            {
                var e = db.Appointments.FirstOrDefault(x => x.Id == dto.Id);
                if (e == null) return false;
                // The listed names keep their stored values, so the donor, creator, handling flag
                // and timestamps cannot be changed from the DTO; Updated is set on the next line.
                dto.CopyTo(e, "Id", "ArchiveId", "Creator", "HandleFlag", "Created", "Updated");
                e.Updated = DateTime.Now;
                // false means either that no appointment had the id or that the save changed no
                // row.
                return db.SaveChanges() > 0;
            }
        }
    }
}
