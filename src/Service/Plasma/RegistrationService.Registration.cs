using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRegistrationService
    {
        IList<RegistrationDTO> GetAllRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn);
        RegistrationDTO GetRegistrationId(Guid id);
        RegistrationDTO GetRegistration(string supplyNum);
        RegistrationDTO GetRegistration(Guid id, bool check);
        RegistrationDTO GetLastRegistration(Guid archiveId, bool check);
        RegistrationDTO GetLastSpepRegistration(Guid archiveId);
        RegistrationDTO HasApplyRegistrationOnToday(Guid archiveId);
        bool CheckTodayRegistration(Guid archiveId);
        bool HasCreateRegistrationOnToday(RegistrationDTO dto);
        bool HasResidenceWillExpiredInDays(Guid archiveId, int days);
        bool CreateRegistration(RegistrationDTO dto, string userName);
        MessageDTO UpdateRegistrationTransportFee(RegistrationDTO dto);
    }

    public partial class RegistrationService
    {
        internal static RegistrationDTO ToDto(Registration r, Archive a = null)
        {
            var dto = r.CopyTo(new RegistrationDTO());
            dto.Archive = a != null ? ArchiveService.ToDto(a, false) : new ArchiveDTO { Id = r.ArchiveId };
            return dto;
        }

        private static IQueryable<Registration> Valid(PowerContext db, Guid archiveId) =>
            db.Registrations.Where(r => r.ArchiveId == archiveId && !r.IsCanceled);

        private static IQueryable<Registration> Today(PowerContext db, Guid archiveId)
        {
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            return Valid(db, archiveId).Where(r => r.DateCollected >= today && r.DateCollected < tomorrow);
        }

        /// <summary>One page of the registrations from..to (not cancelled) of the matching archives, newest first.</summary>
        public IList<RegistrationDTO> GetAllRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn)
        {
            using (var db = NewContext())
            {
                var q = from r in db.Registrations
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on r.ArchiveId equals a.Id
                        where !r.IsCanceled && r.DateCollected >= @from && r.DateCollected <= to
                        select new { r, a, a.PersonalInfo };
                var sn = supplySn?.Trim();
                if (!string.IsNullOrEmpty(sn)) q = q.Where(e => e.r.SupplyNum == sn);
                total = q.Count();
                return q.OrderByDescending(e => e.r.DateCollected).Skip(offset * limit).Take(limit).ToList()
                    .Select(e => ToDto(e.r, e.a)).ToList();
            }
        }

        /// <summary>The registration with its archive; null when there is none.</summary>
        public RegistrationDTO GetRegistrationId(Guid id)
        {
            using (var db = NewContext())
            {
                var r = db.Registrations.FirstOrDefault(e => e.Id == id);
                return r == null ? null : ToDto(r, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == r.ArchiveId));
            }
        }

        /// <summary>The registration of the supply number, with its archive; NoRegistrationException when there is none.</summary>
        public RegistrationDTO GetRegistration(string supplyNum)
        {
            using (var db = NewContext())
            {
                var id = db.Registrations.Where(e => e.SupplyNum == supplyNum).Select(e => (Guid?)e.Id).FirstOrDefault();
                return id == null ? throw new NoRegistrationException() : GetRegistrationId(id.Value);
            }
        }

        /// <summary>The registration with its archive. check: NoRegistrationException when there is none; otherwise null.</summary>
        public RegistrationDTO GetRegistration(Guid id, bool check) =>
            GetRegistrationId(id) ?? (check ? throw new NoRegistrationException() : (RegistrationDTO)null);

        /// <summary>The archive's latest registration (not cancelled) with its archive. check: NoRegistrationException when there
        /// is none; otherwise null.</summary>
        public RegistrationDTO GetLastRegistration(Guid archiveId, bool check)
        {
            using (var db = NewContext())
            {
                var r = Valid(db, archiveId).OrderByDescending(e => e.DateCollected).FirstOrDefault();
                if (r == null && check) throw new NoRegistrationException(archiveId.ToString());
                return r == null ? null : ToDto(r, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == r.ArchiveId));
            }
        }

        /// <summary>The latest registration at which a protein (SPEP) sample was taken; NoRegistrationException when none.</summary>
        public RegistrationDTO GetLastSpepRegistration(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var r = (from e in Valid(db, archiveId)
                         join s in db.BloodSamples on (Guid?)e.Id equals s.RegistrationId
                         where s.SampleType == SampleTypeEnum.ProteinSample
                         orderby e.DateCollected descending
                         select e).FirstOrDefault();
                return ToDto(r ?? throw new NoRegistrationException(archiveId.ToString()));
            }
        }

        /// <summary>A registration of today before the archive's latest one that has a physical exam (the exam
        /// a new registration takes over); NoRegistrationException when there is none.</summary>
        public RegistrationDTO HasApplyRegistrationOnToday(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var apply = Today(db, archiveId).OrderByDescending(e => e.DateCollected).ToList().Skip(1).FirstOrDefault(e => e.ExamResultId != null);
                return ToDto(apply ?? throw new NoRegistrationException(archiveId.ToString()));
            }
        }

        /// <summary>True when the archive has no registration today.</summary>
        public bool CheckTodayRegistration(Guid archiveId)
        {
            using (var db = NewContext())
                return !Today(db, archiveId).Any();
        }

        /// <summary>Whether the registration's archive was registered today already.</summary>
        public bool HasCreateRegistrationOnToday(RegistrationDTO dto)
        {
            using (var db = NewContext())
                return Today(db, dto.Archive?.Id ?? dto.ArchiveId).Any();
        }

        /// <summary>Whether the archive's current residence permit runs out within the days (but has not yet).</summary>
        public bool HasResidenceWillExpiredInDays(Guid archiveId, int days)
        {
            using (var db = NewContext())
            {
                var today = DateTime.Today;
                var expires = db.Residences.Where(r => r.ArchiveId == archiveId && r.StatusEnum == AvailableOrNotEnum.Available)
                    .OrderByDescending(r => r.ExpiredDate).Select(r => (DateTime?)r.ExpiredDate).FirstOrDefault();
                return expires >= today && expires < today.AddDays(days + 1);
            }
        }

        /// <summary>
        /// Saves the registration of dto.Archive as given (supply number, daily order ...), made by userName when
        /// given. One that skips the fingerprint check (FingerIgnore) waits for review: a FingerIgnore in Apply.
        /// </summary>
        public bool CreateRegistration(RegistrationDTO dto, string userName)
        {
            var r = dto.CopyTo(new Registration());
            r.Id = Guid.NewGuid();
            r.ArchiveId = dto.Archive?.Id ?? dto.ArchiveId;
            if (!string.IsNullOrEmpty(userName)) r.Creator = userName;
            using (var db = NewContext())
            {
                db.Registrations.Add(r);
                if (r.FingerIgnore)
                    db.FingerIgnores.Add(new FingerIgnore { Id = Guid.NewGuid(), RegistrationId = r.Id, FingerIgnoreStatus = FingerIgnoreStatusEnum.Apply, Created = DateTime.Now });
                dto.Id = r.Id;
                return db.SaveChanges() > 0;
            }
        }

        public MessageDTO UpdateRegistrationTransportFee(RegistrationDTO dto)
        {
            using (var db = NewContext())
            {
                var r = db.Registrations.FirstOrDefault(e => e.Id == dto.Id);
                if (r == null) return new MessageDTO { Message = "没有找到该登记信息" };
                r.TransportFee = dto.TransportFee;
                r.Updated = DateTime.Now;
                db.SaveChanges();
                return new MessageDTO { Success = true, Message = "车费保存成功" };
            }
        }
    }
}
