/*
 * Lists, reads, creates, edits and audits changes of donors' plasma status. Creation does not set
 * Status itself. While a change is Available it can still be edited. Auditing writes its
 * AfterStatus onto the archive and sets it NotAvailable, so a change is applied to the archive at
 * most once. The lists join archives for display and page by offset times limit, and each method
 * saves through its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaStatusHandleService
    {
        List<PlasmaStatusHandleDTO> GetAllPlasmaStatusHandle(DateTime from, DateTime to, int offset, int limit, out int total, string crteria, int? status);
        List<PlasmaStatusHandleDTO> GetAllByArchiveId(Guid archiveId);
        PlasmaStatusHandleDTO GetPlasmaStatusHandle(Guid id);
        PlasmaStatusHandleDTO CreatePlasmaStatusHandle(PlasmaStatusHandleDTO dto);
        bool UpdatePlasmaStatusHandle(PlasmaStatusHandleDTO dto);
        bool AuditPlasmaStatusHandle(Guid id, string auditUser);
    }

    /// <summary>A change waits for its audit while it is Available; the audit gives the archive its new plasma status.</summary>
    public partial class PlasmaStatusHandleService
    {
        /// <summary>
        /// Shared by the paged list and the single read to attach the archive summary to a change.
        /// </summary>
        private static PlasmaStatusHandleDTO ToDto(PlasmaStatusHandle h, Archive a)
        {
            var dto = h.CopyTo(new PlasmaStatusHandleDTO());
            dto.Archive = ArchiveService.ToDto(a, false);
            return dto;
        }

        /// <summary>One page of the changes made from..to of the matching archives (of the state when given), newest first.</summary>
        public List<PlasmaStatusHandleDTO> GetAllPlasmaStatusHandle(DateTime from, DateTime to, int offset, int limit, out int total, string crteria, int? status)
        {
            using (var db = NewContext())
            {
                // Both Created bounds are inclusive, and only changes whose archive
                // ArchiveService.Search returns for the criteria survive the join. PersonalInfo is
                // selected with the archive for ArchiveService.ToDto.
                var q = from h in db.PlasmaStatusHandles
                        join a in ArchiveService.Search(db, crteria, null, null) on h.ArchiveId equals a.Id
                        where h.Created >= @from && h.Created <= to
                        select new { h, a, a.PersonalInfo };
                // status arrives as an int and is cast to AvailableOrNotEnum before the
                // comparison. It is copied to the local s so the filter compares against a plain
                // enum value.
                if (status.HasValue) { var s = (AvailableOrNotEnum)status.Value; q = q.Where(e => e.h.Status == s); }
                // total is counted before paging. offset is a page index: offset 1 with limit 10
                // returns rows 11 to 20.
                total = q.Count();
                return q.OrderByDescending(e => e.h.Created).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(e.h, e.a)).ToList();
            }
        }

        /// <summary>The archive's changes, oldest first.</summary>
        public List<PlasmaStatusHandleDTO> GetAllByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return db.PlasmaStatusHandles.Where(h => h.ArchiveId == archiveId).OrderBy(h => h.Created).ToList()
                    .Select(h => h.CopyTo(new PlasmaStatusHandleDTO())).ToList();
        }

        /// <summary>The change with its archive; NotFoundException when none.</summary>
        public PlasmaStatusHandleDTO GetPlasmaStatusHandle(Guid id)
        {
            using (var db = NewContext())
            {
                // A missing change throws NotFoundException. A change whose archive row is gone
                // makes First throw InvalidOperationException instead. PersonalInfo is included
                // for ArchiveService.ToDto.
                var h = db.PlasmaStatusHandles.FirstOrDefault(e => e.Id == id) ?? throw new NotFoundException(id.ToString());
                return ToDto(h, db.Archives.Include("PersonalInfo").First(a => a.Id == h.ArchiveId));
            }
        }

        public PlasmaStatusHandleDTO CreatePlasmaStatusHandle(PlasmaStatusHandleDTO dto)
        {
            using (var db = NewContext())
            {
                // Id and CreatorId are set after the copy, and Updated starts equal to Created.
                // The saved entity is then copied back onto the caller's own dto, which is
                // returned.
                var h = dto.CopyTo(new PlasmaStatusHandle());
                h.Id = Guid.NewGuid();
                h.CreatorId = UserId;
                h.Updated = h.Created;
                db.PlasmaStatusHandles.Add(h);
                db.SaveChanges();
                return h.CopyTo(dto);
            }
        }

        /// <summary>Saves the new status, reason and time limit of a change that waits for its audit.</summary>
        public bool UpdatePlasmaStatusHandle(PlasmaStatusHandleDTO dto)
        {
            using (var db = NewContext())
            {
                // Only a change still Available can be edited, so once it has been audited its
                // status, reason and time limit are no longer changed here and false is returned.
                var h = db.PlasmaStatusHandles.FirstOrDefault(e => e.Id == dto.Id && e.Status == AvailableOrNotEnum.Available);
                if (h == null) return false;
                h.AfterStatus = dto.AfterStatus;
                h.RejectReason = dto.RejectReason;
                h.TimeLimit = dto.TimeLimit;
                h.UpdatorId = UserId;
                h.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Audits a change that waits for it: the archive takes its new plasma status; false when there is none.</summary>
        public bool AuditPlasmaStatusHandle(Guid id, string auditUser)
        {
            using (var db = NewContext())
            {
                // Requiring Available makes a second audit of the same change return false,
                // because the first audit sets it NotAvailable.
                var h = db.PlasmaStatusHandles.FirstOrDefault(e => e.Id == id && e.Status == AvailableOrNotEnum.Available);
                if (h == null) return false;
                // First throws when the archive row is gone. The archive's new status and the
                // change's audit fields are written together by the single SaveChanges below.
                var archive = db.Archives.First(a => a.Id == h.ArchiveId);
                archive.PlasmaStatus = h.AfterStatus;
                archive.Updated = DateTime.Now;
                h.Status = AvailableOrNotEnum.NotAvailable;
                h.AuditUser = auditUser;
                // AuditDate and Updated share one DateTime.Now reading.
                h.AuditDate = h.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }
    }
}
