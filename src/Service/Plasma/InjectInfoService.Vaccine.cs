/*
 * Lists, reads, creates and edits vaccinations. Every mapping goes through ToDto with the vaccine
 * dictionary from VaccineService.All and, where loaded, the archive. The paged list joins to
 * archives found by ArchiveService.Search and can narrow them by the archive's PlasmaType.
 * Creating a vaccination also marks its appointment handled in the same SaveChanges, and the base
 * class's UserId is stamped as creator or updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service.Interface;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IInjectInfoService
    {
        IList<InjectInfoDTO> GetAllInjectInfos(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string station, int? plasmaType, string cardSn);
        InjectInfoDTO GetInjectInfoById(Guid id);
        bool IsExistInjectInfoThatDay(Guid archiveId);
        bool CreateInjectInfo(InjectInfoDTO dto);
        bool UpdateInjectInfo(InjectInfoDTO dto);
    }

    public partial class InjectInfoService
    {
        private static InjectInfoDTO ToDto(InjectInfo e, IDictionary<Guid, VaccineDTO> vaccines, Archive a = null)
        {
            var dto = e.CopyTo(new InjectInfoDTO());
            // A VaccineId missing from the dictionary leaves vaccine null, so VaccineDto is null
            // rather than the call failing.
            vaccines.TryGetValue(e.VaccineId, out var vaccine);
            dto.VaccineDto = vaccine;
            // The archive is optional; without it, ArchiveDto is left unset.
            if (a != null) dto.ArchiveDto = ArchiveService.ToDto(a, false);
            return dto;
        }

        /// <summary>One page of the vaccinations given from..to to the matching archives (of the plasma type when
        /// given), the latest first.</summary>
        public IList<InjectInfoDTO> GetAllInjectInfos(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string station, int? plasmaType, string cardSn)
        {
            using (var db = NewContext())
            {
                var q = from i in db.InjectInfos
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on i.ArchiveId equals a.Id
                        where i.InjectDate >= @from && i.InjectDate <= to
                        select new { i, a, a.PersonalInfo };
                // The plasma type filter applies only when given and compares the archive's
                // PlasmaType. total is counted after this filter but before paging.
                if (plasmaType.HasValue)
                {
                    var type = plasmaType.Value;
                    q = q.Where(x => x.a.PlasmaType == type);
                }
                total = q.Count();
                var vaccines = VaccineService.All(db);
                // offset is a page index, so offset 2 with limit 15 skips 30 rows.
                return q.OrderByDescending(x => x.i.InjectDate).Skip(offset * limit).Take(limit).ToList().Select(x => ToDto(x.i, vaccines, x.a)).ToList();
            }
        }

        /// <summary>The vaccination with its archive and vaccine; NotFoundException when there is none.</summary>
        public InjectInfoDTO GetInjectInfoById(Guid id)
        {
            using (var db = NewContext())
            {
                var e = db.InjectInfos.FirstOrDefault(i => i.Id == id) ?? throw new NotFoundException(id.ToString());
                // A missing archive is passed as null, so the vaccination is still returned
                // without ArchiveDto.
                return ToDto(e, VaccineService.All(db), db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == e.ArchiveId));
            }
        }

        /// <summary>Whether the archive has a vaccination given today.</summary>
        public bool IsExistInjectInfoThatDay(Guid archiveId)
        {
            var today = DateTime.Today;
            // The range is half-open: a vaccination at 23:59 today counts and one at midnight
            // tomorrow does not, whatever the time of the call.
            var tomorrow = today.AddDays(1);
            using (var db = NewContext())
                return db.InjectInfos.Any(i => i.ArchiveId == archiveId && i.InjectDate >= today && i.InjectDate < tomorrow);
        }

        /// <summary>Saves the vaccination; the appointment it was given for is handled.</summary>
        public bool CreateInjectInfo(InjectInfoDTO dto)
        {
            using (var db = NewContext())
            {
                var e = dto.CopyTo(new InjectInfo());
                e.Id = Guid.NewGuid();
                e.CreatorId = UserId;
                db.InjectInfos.Add(e);
                // Without an AppointmentId, or when no appointment has that id, the vaccination is
                // saved alone.
                var appointment = dto.AppointmentId.HasValue ? db.Appointments.FirstOrDefault(a => a.Id == dto.AppointmentId.Value) : null;
                if (appointment != null)
                {
                    appointment.HandleFlag = true;
                    appointment.Updated = DateTime.Now;
                }
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the edited fields (not the donor, appointment, creator, branch or expiry).</summary>
        public bool UpdateInjectInfo(InjectInfoDTO dto)
        {
            using (var db = NewContext())
            {
                var e = db.InjectInfos.FirstOrDefault(i => i.Id == dto.Id) ?? throw new NotFoundException(dto.Id.ToString());
                dto.CopyTo(e, "Id", "ArchiveId", "AppointmentId", "CreatorId", "BranchCode", "ExpiredDate");
                // UpdaterId is set to the calling user after the copy, so any value sent in the
                // DTO is overwritten.
                e.UpdaterId = UserId;
                return db.SaveChanges() > 0;
            }
        }
    }
}
