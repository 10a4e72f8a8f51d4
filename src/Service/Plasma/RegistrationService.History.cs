using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRegistrationService
    {
        IList<RegistrationDTO> GetRegistrationByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
        IList<RegistrationDTO> GetFingerIgnoreRegistrations(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station);
        bool UpdateRegistrationFingerIgnore(Guid registrationId, FingerIgnoreStatusEnum status);
    }

    public partial class RegistrationService
    {
        /// <summary>The archive's registrations (not cancelled) made from..to (each bound only when given), newest first.</summary>
        public IList<RegistrationDTO> GetRegistrationByArchiveId(Guid archiveId, DateTime? from, DateTime? to) =>
            GetRegistrations(archiveId, from ?? DateTime.MinValue, to ?? DateTime.MaxValue);

        /// <summary>One page of the registrations from..to of the matching archives that skipped the fingerprint check
        /// (指纹忽略), newest first, each with its review's state.</summary>
        public IList<RegistrationDTO> GetFingerIgnoreRegistrations(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station)
        {
            using (var db = NewContext())
            {
                var q = from f in db.FingerIgnores
                        join r in db.Registrations on f.RegistrationId equals r.Id
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on r.ArchiveId equals a.Id
                        where r.DateCollected >= @from && r.DateCollected <= to
                        select new { f.FingerIgnoreStatus, r, a, a.PersonalInfo };
                total = q.Count();
                return q.OrderByDescending(e => e.r.DateCollected).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = ToDto(e.r, e.a);
                    dto.FingerIgnoreStatus = e.FingerIgnoreStatus;
                    return dto;
                }).ToList();
            }
        }

        /// <summary>Gives the registration's fingerprint-skip its review (PASS lets the face check be skipped); false when it has none.</summary>
        public bool UpdateRegistrationFingerIgnore(Guid registrationId, FingerIgnoreStatusEnum status)
        {
            using (var db = NewContext())
            {
                var ignore = db.FingerIgnores.FirstOrDefault(f => f.RegistrationId == registrationId);
                if (ignore == null) return false;
                ignore.FingerIgnoreStatus = status;
                db.SaveChanges();
                return true;
            }
        }
    }
}
