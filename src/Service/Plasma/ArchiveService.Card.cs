using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface IArchiveService
    {
        ArchiveDTO GetArchiveByCrteria(string crteria);
        bool SetArchiveValidated(Guid archiveId, string userName);
        ArchiveDTO CreateCardSn(string cardSn, Guid archiveId);
        bool CreateGrantCardSituation(Guid archiveId, string cardSn);
        bool CheckIcCard(string cardSn, string plasmaCard);
        ArchiveDTO UpdateSomeForArchive(ArchiveDTO dto, CardStatusEnum cardStatus);
        IList<FaceRecordDTO> GetPhotoListByParam(DateTime from, DateTime to, int offset, int limit, out int total, string station, int? type,
            string crteria, string cardSn, string supplySn);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class ArchiveService
    {
        /// <summary>The archive of the ID number, plasma card or archive code (or name); ArchiveNotFoundException when none.</summary>
        public ArchiveDTO GetArchiveByCrteria(string crteria)
        {
            using (var db = NewContext())
                return ToDto(Search(db, crteria, null, null).OrderBy(a => a.Created).FirstOrDefault() ?? throw new ArchiveNotFoundException(crteria));
        }

        /// <summary>Approves the card application of the archive (it waits for its card); false when it has none.</summary>
        public bool SetArchiveValidated(Guid archiveId, string userName)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, archiveId);
                if (archive.ArchiveStatus != ArchiveStatusEnum.Wait) return false;
                archive.ArchiveStatus = ArchiveStatusEnum.Passd;
                archive.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Writes the IC card serial to the archive; an approved archive can then be registered.
        /// CardSnDuplicatedException when another archive holds the card.</summary>
        public ArchiveDTO CreateCardSn(string cardSn, Guid archiveId)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, archiveId);
                if (db.Archives.Any(a => a.CardSn == cardSn && a.Id != archiveId)) throw new CardSnDuplicatedException(cardSn);
                archive.CardSn = cardSn;
                archive.CardStatus = CardStatusEnum.Card;
                if (archive.ArchiveStatus == ArchiveStatusEnum.Passd) archive.ArchiveStatus = ArchiveStatusEnum.Approving;
                if (string.IsNullOrEmpty(archive.PlasmaCard)) archive.PlasmaCard = archive.ArchiveCode;
                archive.Updated = DateTime.Now;
                db.SaveChanges();
                return ToDto(archive, false);
            }
        }

        /// <summary>Records the card handed to the donor by the user.</summary>
        public bool CreateGrantCardSituation(Guid archiveId, string cardSn)
        {
            using (var db = NewContext())
            {
                db.DeliverRecords.Add(new DeliverRecord
                {
                    Id = Guid.NewGuid(), ArchiveId = archiveId, CardSn = cardSn, Created = DateTime.Now,
                    HandlerName = db.Users.Where(u => u.Id == UserId).Select(u => u.Name).FirstOrDefault()
                });
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Whether an archive holds the IC card (with the plasma card, when given).</summary>
        public bool CheckIcCard(string cardSn, string plasmaCard)
        {
            using (var db = NewContext())
                return db.Archives.Any(a => a.CardSn == cardSn && (string.IsNullOrEmpty(plasmaCard) || a.PlasmaCard == plasmaCard));
        }

        /// <summary>Sets the status of the archive's plasma card.</summary>
        public ArchiveDTO UpdateSomeForArchive(ArchiveDTO dto, CardStatusEnum cardStatus)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, dto.Id);
                archive.CardStatus = cardStatus;
                archive.Updated = DateTime.Now;
                db.SaveChanges();
                return ToDto(archive, false);
            }
        }

        /// <summary>One page of the face-recognition records made from..to (of the picture type when given), the latest
        /// first, with the donor: the event is a registration, an archive, or a sample, medical record or exam record traced
        /// to its archive and registration. The records are this station's.</summary>
        public IList<FaceRecordDTO> GetPhotoListByParam(DateTime from, DateTime to, int offset, int limit, out int total, string station, int? type,
            string crteria, string cardSn, string supplySn)
        {
            using (var db = NewContext())
            {
                var archives = Search(db, crteria, cardSn, null);
                var q = from f in db.FaceDiscernRecords
                        join s in db.BloodSamples on f.EventId equals (Guid?)s.Id into ss
                        from s in ss.DefaultIfEmpty()
                        join m in db.MedicalRecords on f.EventId equals (Guid?)m.Id into ms
                        from m in ms.DefaultIfEmpty()
                        join e in db.PhysicalExamRecords on f.EventId equals (Guid?)e.Id into es
                        from e in es.DefaultIfEmpty()
                        let registrationId = s != null ? s.RegistrationId : m != null ? (Guid?)m.RegistrationId : e != null ? (Guid?)e.RegistrationId : f.EventId
                        join r in db.Registrations on registrationId equals (Guid?)r.Id into rs
                        from r in rs.DefaultIfEmpty()
                        from a in archives
                        where (r != null ? (Guid?)r.ArchiveId : s != null ? (Guid?)s.Archiveid : m != null ? (Guid?)m.ArchiveId : f.EventId) == a.Id
                              && f.Created >= @from && f.Created <= to
                        select new { f, r.SupplyNum, a, a.PersonalInfo };
                if (type.HasValue)
                {
                    var faceType = (FacePictureTypeEnum)type.Value;
                    q = q.Where(x => x.f.FaceType == faceType);
                }
                if (!string.IsNullOrWhiteSpace(supplySn))
                {
                    var sn = supplySn.Trim();
                    q = q.Where(x => x.SupplyNum == sn);
                }
                total = q.Count();
                return q.OrderByDescending(x => x.f.Created).Skip(offset * limit).Take(limit).ToList().Select(x => new FaceRecordDTO
                {
                    Id = x.f.Id, EventId = x.f.EventId, Type = x.f.FaceType, Url = x.f.ImgUrl, Result = x.f.Score?.ToString("0.##"),
                    Created = x.f.Created, Name = x.PersonalInfo.Name, IDNum = x.PersonalInfo.IDNum, Sex = x.PersonalInfo.Gender,
                    PlasmaCard = x.a.PlasmaCard, SupplyNum = x.SupplyNum, Discern = x.f.CopyTo(new FaceDiscernRecordDto())
                }).ToList();
            }
        }
    }
}
