/*
 * Manages donor archives: reading, creating and editing them with their personal info, residence
 * permits, fingerprints and ID photos, listing registrations with check results, and asking the
 * cloud platform about archives and the black list. Search is the shared filter that the archive
 * lists by text, card or station start from. Find loads one archive with PersonalInfo or throws
 * ArchiveNotFoundException, and ToDto with PropertyCopy turns entities into DTOs. Every public
 * method opens and disposes its own context, and lists run ToList on one page before copying, so
 * the reflection-based copy runs in memory. Paging treats offset as a page index multiplied by
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Message;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility;
using CALNELIA.Utility.CloudPlatForm;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface IArchiveService
    {
        ResidenceDTO GetResidence(Guid archiveId);
        IList<ArchiveDTO> GetAllArchives(ArchiveStatusEnum? archiveStatus, PlasmaStatusEnum? plasmaStatus, AreaTypeEnum? areaType, string crteria,
            DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station);
        ArchiveDTO GetArchiveByIdNum(string idNum);
        ArchiveDTO GetArchiveByPlasmaCard(string plasmaCard);
        ArchiveDTO GetArchiveByArchiveId(Guid archiveId);
        ArchiveDTO GetArchiveByArchiveCode(string archiveCode);
        bool HasArchiveInCloudPlatform(string idNum, ref string archiveDb);
        bool HasArchiveInNewCloudPlatform(string idNum, ref string archiveId);
        bool IsInBlackList(string idNum, ref string blackListDb);
        ArchiveDTO CreateArchive(ArchiveDTO dto, string orgCode);
        ArchiveDTO UpdateArchiveInfo(ArchiveDTO dto, bool updateFingerValid, bool updatePlasmaType);
        bool UpdatePersonalInfo(ArchiveDTO dto);
        IList<ResidenceDTO> GetResidences(Guid archiveId);
        bool CreateResidence(ResidenceDTO dto);
        bool UpdateResidence(ResidenceDTO dto);
        bool DeleteResidence(string idNum, Guid residenceId);
        ArchiveDTO GetAllFingerPrints(Guid archiveId);
        FingerPrintDTO CreateFingerprint(Guid personalInfoId, FingerPrintDTO dto);
        bool DeleteFingerPrints(Guid archiveId, Guid id);
        PlasmaStatusMessageDTO GetArchiveCurrentPlasmaStatus(Guid archiveId);
        ArchiveDTO UpdateArchiveCurrentPlasmaStatus(Guid archiveId, PlasmaStatusEnum plasmaStatus);
        IList<IdPhotoDTO> GetAllIdPhoto(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station);
        bool UpdateImgPhoto(IdPhotoDTO dto);
        IList<IntradayPlysicalExamDTO> GetAllIntradayPlysicalExam(DateTime day, string crteria, int offset, int limit, out int total, string cardSn,
            ArchiveCollectingStatusOrderConditionEnum? order, string supplySn);
        IList<LatestPersonPhysicalExamDTO> GetAllLatestPersonPhysicalExam(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class ArchiveService : ServiceBase, IArchiveService
    {
        public ArchiveService(Guid userId) : base(userId) { }

        /// <summary>The archive's current residence permit: the available one that expires last;
        /// EntityNotExistException when the archive has none.</summary>
        public ResidenceDTO GetResidence(Guid archiveId)
        {
            using (var db = NewContext())
            {
                // Only Available permits count, and ties in expiry go to the latest Created; of
                // two available permits expiring the same day, the one created later is returned.
                var r = db.Residences.Where(e => e.ArchiveId == archiveId && e.StatusEnum == AvailableOrNotEnum.Available)
                    .OrderByDescending(e => e.ExpiredDate).ThenByDescending(e => e.Created).FirstOrDefault();
                if (r == null) throw new EntityNotExistException(archiveId.ToString());
                // Fields are copied one by one here, while GetResidences uses PropertyCopy.
                return new ResidenceDTO
                {
                    Id = r.Id, ArchiveId = r.ArchiveId, ResidencePermitNum = r.ResidencePermitNum, Address = r.Address,
                    City = r.City, County = r.County, Township = r.Township, Village = r.Village,
                    ResidencePhoto = r.ResidencePhoto, ExpiredDate = r.ExpiredDate, ResidenceFront = r.ResidenceFront,
                    ResidenceBack = r.ResidenceBack, AuthorityOrg = r.AuthorityOrg, Created = r.Created,
                    DateCollected = r.DateCollected, Creator = r.Creator, CreatedOrgId = r.CreatedOrgId,
                    CreatedOrg = r.CreatedOrg, StatusEnum = r.StatusEnum, Updated = r.Updated
                };
            }
        }

        /// <summary>
        /// withFingers false skips the fingerprint list, as the list pages do; true reads
        /// PersonalInfo.FingerPrints in creation order. PersonalInfo must be loaded, which is why
        /// Find and the lookups include it.
        /// </summary>
        internal static ArchiveDTO ToDto(Archive a, bool withFingers = true)
        {
            var dto = PropertyCopy.To(a, new ArchiveDTO());
            // If PersonalInfo is null, PropertyCopy returns the new, empty PersonalInfoDTO
            // unchanged.
            dto.PersonalInfo = PropertyCopy.To(a.PersonalInfo, new PersonalInfoDTO());
            if (withFingers)
                dto.FingerPrints = a.PersonalInfo.FingerPrints.OrderBy(f => f.Created).Select(f => PropertyCopy.To(f, new FingerPrintDTO())).ToList();
            return dto;
        }

        /// <summary>Archives whose ID number, plasma card or archive code is the criteria, or whose name holds it;
        /// of the IC card and the station (branch name or code) when given.</summary>
        internal static IQueryable<Archive> Search(PowerContext db, string crteria, string cardSn, string station)
        {
            // Include keeps PersonalInfo with each archive, both for ToDto and for the name and ID
            // filters.
            IQueryable<Archive> q = db.Archives.Include("PersonalInfo");
            if (!string.IsNullOrWhiteSpace(crteria))
            {
                var c = crteria.Trim();
                // The trimmed criteria must equal the ID number, plasma card or archive code
                // exactly, or be part of the name, so a surname fragment can match many archives.
                q = q.Where(a => a.PersonalInfo.IDNum == c || a.PlasmaCard == c || a.ArchiveCode == c || a.PersonalInfo.Name.Contains(c));
            }
            // cardSn is compared untrimmed, unlike crteria.
            if (!string.IsNullOrWhiteSpace(cardSn)) q = q.Where(a => a.CardSn == cardSn);
            // station may be either the branch name or the branch code.
            if (!string.IsNullOrWhiteSpace(station)) q = q.Where(a => a.Branch == station || a.BranchCode == station);
            return q;
        }

        /// <summary>One page of the archives created from..to that match, newest first.</summary>
        public IList<ArchiveDTO> GetAllArchives(ArchiveStatusEnum? archiveStatus, PlasmaStatusEnum? plasmaStatus, AreaTypeEnum? areaType, string crteria,
            DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station)
        {
            using (var db = NewContext())
            {
                // The creation range is inclusive at both ends.
                var q = Search(db, crteria, cardSn, station).Where(a => a.Created >= from && a.Created <= to);
                // Each nullable filter applies only when it has a value.
                if (archiveStatus.HasValue) q = q.Where(a => a.ArchiveStatus == archiveStatus.Value);
                if (plasmaStatus.HasValue) q = q.Where(a => a.PlasmaStatus == plasmaStatus.Value);
                if (areaType.HasValue) q = q.Where(a => a.AreaType == areaType.Value);
                // total counts the matches before paging.
                total = q.Count();
                // Newest first; offset 1 with limit 15 skips 15 rows and returns rows 16 to 30,
                // without fingerprints.
                return q.OrderByDescending(a => a.Created).Skip(offset * limit).Take(limit).ToList().Select(a => ToDto(a, false)).ToList();
            }
        }

        /// <summary>
        /// Includes PersonalInfo so ToDto and callers can use it; the exception carries no id.
        /// </summary>
        private static Archive Find(PowerContext db, Guid archiveId) =>
            db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == archiveId) ?? throw new ArchiveNotFoundException();

        /// <summary>The archive with its fingerprints; ArchiveNotFoundException when there is none.</summary>
        public ArchiveDTO GetArchiveByIdNum(string idNum)
        {
            using (var db = NewContext())
            {
                // No order is given, so if several archives shared the number, any one of them
                // could be returned.
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.PersonalInfo.IDNum == idNum);
                return ToDto(archive ?? throw new ArchiveNotFoundException(idNum));
            }
        }

        public ArchiveDTO GetArchiveByPlasmaCard(string plasmaCard)
        {
            using (var db = NewContext())
            {
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.PlasmaCard == plasmaCard);
                return ToDto(archive ?? throw new ArchiveNotFoundException(plasmaCard));
            }
        }

        public ArchiveDTO GetArchiveByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return ToDto(Find(db, archiveId));
        }

        public ArchiveDTO GetArchiveByArchiveCode(string archiveCode)
        {
            using (var db = NewContext())
            {
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.ArchiveCode == archiveCode);
                return ToDto(archive ?? throw new ArchiveNotFoundException(archiveCode));
            }
        }

        /// <summary>Whether this or another station keeps an archive or an application of the ID number
        /// on the cloud platform; archiveDb names them.</summary>
        public bool HasArchiveInCloudPlatform(string idNum, ref string archiveDb) => CloudPlatFormClient.Find("Archive", idNum, ref archiveDb);

        /// <summary>
        /// Same lookup as HasArchiveInCloudPlatform, but under "NewArchive"; archiveId receives
        /// what the client returns.
        /// </summary>
        public bool HasArchiveInNewCloudPlatform(string idNum, ref string archiveId) => CloudPlatFormClient.Find("NewArchive", idNum, ref archiveId);

        /// <summary>Whether a station refused the donor for good (永拒); blackListDb names the stations.</summary>
        public bool IsInBlackList(string idNum, ref string blackListDb) => CloudPlatFormClient.Find("BlackList", idNum, ref blackListDb);

        /// <summary>
        /// Saves a new archive and its personal info; the archive code (also the plasma card number) is
        /// the station's orgCode and the next number of its archives. ArchiveExistException when an
        /// archive of the ID number exists.
        /// </summary>
        public ArchiveDTO CreateArchive(ArchiveDTO dto, string orgCode)
        {
            using (var db = NewContext())
            {
                var idNum = dto.PersonalInfo.IDNum;
                // The duplicate check runs against PersonalInfos, not Archives, on the untrimmed
                // ID number.
                if (db.PersonalInfos.Any(p => p.IDNum == idNum)) throw new ArchiveExistException(idNum);
                var archive = PropertyCopy.To(dto, new Archive());
                archive.Id = Guid.NewGuid();
                archive.PersonalInfo = PropertyCopy.To(dto.PersonalInfo, new PersonalInfo());
                // The new personal info and the archive's PersonalInfoId get the same fresh id, so
                // the link is set explicitly before saving.
                archive.PersonalInfo.Id = archive.PersonalInfoId = Guid.NewGuid();
                // The code is orgCode followed by one more than the number of codes with that
                // prefix, padded to six digits: orgCode "A01" with 41 such archives gives
                // "A01000042". The plasma card gets the same value.
                archive.ArchiveCode = archive.PlasmaCard = orgCode + (db.Archives.Count(a => a.ArchiveCode.StartsWith(orgCode)) + 1).ToString("D6");
                db.Archives.Add(archive);
                // One SaveChanges inserts both the archive and its personal info.
                db.SaveChanges();
                return ToDto(archive);
            }
        }

        /// <summary>
        /// Saves the fields the archive form edits (the ID-card expiry only when given); the finger
        /// validation with updateFingerValid, the plasma type with updatePlasmaType.
        /// </summary>
        public ArchiveDTO UpdateArchiveInfo(ArchiveDTO dto, bool updateFingerValid, bool updatePlasmaType)
        {
            using (var db = NewContext())
            {
                // Find throws when the id is unknown.
                var archive = Find(db, dto.Id);
                // Only these archive fields come from the DTO; codes, card numbers and archive
                // status keep their stored values.
                archive.AreaType = dto.AreaType;
                archive.Job = dto.Job;
                archive.Phone = dto.Phone;
                archive.MobilePhone = dto.MobilePhone;
                archive.Maintainer = dto.Maintainer;
                archive.SecondMaintainer = dto.SecondMaintainer;
                archive.Remark = dto.Remark;
                archive.TransportFee = dto.TransportFee;
                archive.AssociatedName = dto.AssociatedName;
                archive.CardStatus = dto.CardStatus;
                archive.ReactionBelongRangeRegion = dto.ReactionBelongRangeRegion;
                // The plasma type changes only when the caller asks for it.
                if (updatePlasmaType) archive.PlasmaType = dto.PlasmaType;
                // The three finger validation fields change together, and only with
                // updateFingerValid.
                if (updateFingerValid)
                {
                    archive.FingerValidStatus = dto.FingerValidStatus;
                    archive.FingerValidNeedApprove = dto.FingerValidNeedApprove;
                    archive.FingerValidReason = dto.FingerValidReason;
                }
                var info = archive.PersonalInfo;
                var p = dto.PersonalInfo;
                // A null PersonalInfo leaves every ID-card field unchanged.
                if (p != null)
                {
                    // The ID number, photos and expiry are left out of the bulk copy so that each
                    // is set only under its own rule below.
                    PropertyCopy.To(p, info, "Id", "IDNum", "IDPhoto", "IDPhotoBase64", "IDExpireDate", "Updated");
                    // A default (unset) expiry in the DTO keeps the stored date.
                    if (p.IDExpireDate != default(DateTime)) info.IDExpireDate = p.IDExpireDate;
                    // A blank ID number keeps the stored one; a given one is saved trimmed.
                    if (!string.IsNullOrWhiteSpace(p.IDNum)) info.IDNum = p.IDNum.Trim();
                    info.Updated = DateTime.Now;
                }
                archive.Updated = DateTime.Now;
                db.SaveChanges();
                // The result includes fingerprints.
                return ToDto(archive);
            }
        }

        /// <summary>Saves the ID-card fields (not the ID number or photo).</summary>
        public bool UpdatePersonalInfo(ArchiveDTO dto)
        {
            using (var db = NewContext())
            {
                // Find throws when the archive id is unknown.
                var info = Find(db, dto.Id).PersonalInfo;
                // Unlike UpdateArchiveInfo, IDExpireDate is copied here even when it is default.
                PropertyCopy.To(dto.PersonalInfo, info, "Id", "IDNum", "IDPhoto", "IDPhotoBase64", "Updated");
                info.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        public IList<ResidenceDTO> GetResidences(Guid archiveId)
        {
            using (var db = NewContext())
                return db.Residences.Where(r => r.ArchiveId == archiveId).OrderByDescending(r => r.ExpiredDate).ToList()
                    .Select(r => PropertyCopy.To(r, new ResidenceDTO())).ToList();
        }

        public bool CreateResidence(ResidenceDTO dto)
        {
            using (var db = NewContext())
            {
                // Every simple field, including ArchiveId, comes from the DTO; only Id is
                // generated.
                var residence = PropertyCopy.To(dto, new Residence());
                residence.Id = Guid.NewGuid();
                db.Residences.Add(residence);
                return db.SaveChanges() > 0;
            }
        }

        public bool UpdateResidence(ResidenceDTO dto)
        {
            using (var db = NewContext())
            {
                var residence = db.Residences.FirstOrDefault(r => r.Id == dto.Id);
                if (residence == null) return false;
                // Id, ArchiveId and Created keep their stored values, so an update cannot move a
                // permit to another archive.
                PropertyCopy.To(dto, residence, "Id", "ArchiveId", "Created");
                return db.SaveChanges() > 0;
            }
        }

        public bool DeleteResidence(string idNum, Guid residenceId)
        {
            using (var db = NewContext())
            {
                // The permit is removed only if it belongs to the archive of that ID number;
                // otherwise the method returns false.
                var residence = (from r in db.Residences
                                 join a in db.Archives on r.ArchiveId equals a.Id
                                 where r.Id == residenceId && a.PersonalInfo.IDNum == idNum
                                 select r).FirstOrDefault();
                if (residence == null) return false;
                db.Residences.Remove(residence);
                return db.SaveChanges() > 0;
            }
        }

        public ArchiveDTO GetAllFingerPrints(Guid archiveId)
        {
            using (var db = NewContext())
                return ToDto(Find(db, archiveId));
        }

        public FingerPrintDTO CreateFingerprint(Guid personalInfoId, FingerPrintDTO dto)
        {
            using (var db = NewContext())
            {
                var finger = PropertyCopy.To(dto, new FingerPrint());
                finger.Id = Guid.NewGuid();
                // The personalInfoId argument overrides whatever the DTO holds.
                finger.PersonalInfoId = personalInfoId;
                // A Created value sent in the DTO is kept; a default one becomes now.
                if (finger.Created == default(DateTime)) finger.Created = DateTime.Now;
                db.FingerPrints.Add(finger);
                db.SaveChanges();
                return PropertyCopy.To(finger, new FingerPrintDTO());
            }
        }

        public bool DeleteFingerPrints(Guid archiveId, Guid id)
        {
            using (var db = NewContext())
            {
                // Find throws for an unknown archive, while a fingerprint of another person only
                // gives false.
                var personalInfoId = Find(db, archiveId).PersonalInfoId;
                var finger = db.FingerPrints.FirstOrDefault(f => f.Id == id && f.PersonalInfoId == personalInfoId);
                if (finger == null) return false;
                db.FingerPrints.Remove(finger);
                return db.SaveChanges() > 0;
            }
        }

        public PlasmaStatusMessageDTO GetArchiveCurrentPlasmaStatus(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, archiveId);
                return new PlasmaStatusMessageDTO
                {
                    ArchiveId = archive.Id, StationCode = ConfigHelper.StationCode, PlasmaStatus = archive.PlasmaStatus, Updated = archive.Updated
                };
            }
        }

        public ArchiveDTO UpdateArchiveCurrentPlasmaStatus(Guid archiveId, PlasmaStatusEnum plasmaStatus)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, archiveId);
                // The status is written as given and Updated is stamped; the result includes
                // fingerprints.
                archive.PlasmaStatus = plasmaStatus;
                archive.Updated = DateTime.Now;
                db.SaveChanges();
                return ToDto(archive);
            }
        }

        /// <summary>The ID photos of one page of the archives created from..to that match.</summary>
        public IList<IdPhotoDTO> GetAllIdPhoto(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station)
        {
            using (var db = NewContext())
            {
                var q = Search(db, crteria, cardSn, station).Where(a => a.Created >= from && a.Created <= to);
                total = q.Count();
                // The archives are paged newest first before projecting to PersonalInfo, so a page
                // holds the ID data of those archives only.
                return q.OrderByDescending(a => a.Created).Skip(offset * limit).Take(limit).Select(a => a.PersonalInfo).ToList()
                    .Select(p => new IdPhotoDTO { IdNum = p.IDNum, Name = p.Name, IDPhoto = p.IDPhoto, IdPhotoBase64 = p.IDPhotoBase64 }).ToList();
            }
        }

        public bool UpdateImgPhoto(IdPhotoDTO dto)
        {
            using (var db = NewContext())
            {
                // Matched by exact ID number; false when no person has it.
                var info = db.PersonalInfos.FirstOrDefault(p => p.IDNum == dto.IdNum);
                if (info == null) return false;
                info.IDPhoto = dto.IDPhoto;
                info.IDPhotoBase64 = dto.IdPhotoBase64;
                info.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The registrations (not cancelled) with their archives, of the matching archives, from..to.</summary>
        private static IQueryable<RegisteredArchive> Registered(PowerContext db, string crteria, string cardSn, DateTime from, DateTime to) =>
            from r in db.Registrations
            join a in Search(db, crteria, cardSn, null) on r.ArchiveId equals a.Id
            where !r.IsCanceled && r.DateCollected >= @from && r.DateCollected <= to
            select new RegisteredArchive { Registration = r, Archive = a, PersonalInfo = a.PersonalInfo };

        /// <summary>
        /// Named carrier for the rows of Registered, so they can be filtered, sorted and handed to
        /// ToExamDto.
        /// </summary>
        private class RegisteredArchive
        {
            public Registration Registration { get; set; }
            public Archive Archive { get; set; }
            public PersonalInfo PersonalInfo { get; set; }
        }

        /// <summary>
        /// Copies the registration's simple fields except Id into T, then sets RegistrationId, and
        /// takes the name, ID number and plasma card from the donor row.
        /// </summary>
        private static T ToExamDto<T>(RegisteredArchive e) where T : IntradayPlysicalExamDTO, new()
        {
            var dto = PropertyCopy.To(e.Registration, new T(), "Id");
            dto.RegistrationId = e.Registration.Id;
            dto.Name = e.PersonalInfo.Name;
            dto.IDNum = e.PersonalInfo.IDNum;
            dto.PlasmaCard = e.Archive.PlasmaCard;
            return dto;
        }

        /// <summary>One page of the day's registrations with the results of their checks.</summary>
        public IList<IntradayPlysicalExamDTO> GetAllIntradayPlysicalExam(DateTime day, string crteria, int offset, int limit, out int total, string cardSn,
            ArchiveCollectingStatusOrderConditionEnum? order, string supplySn)
        {
            using (var db = NewContext())
            {
                // The day runs from midnight to one tick before the next midnight, so any time on
                // 5 May covers 00:00:00 to 23:59:59.9999999 inclusive.
                var q = Registered(db, crteria, cardSn, day.Date, day.Date.AddDays(1).AddTicks(-1));
                // The supply number must match exactly and is not trimmed.
                if (!string.IsNullOrWhiteSpace(supplySn)) q = q.Where(e => e.Registration.SupplyNum == supplySn);
                total = q.Count();
                // Sorted by supply number or name when asked; a null or any other value sorts by
                // registration time.
                var sorted = order == ArchiveCollectingStatusOrderConditionEnum.SupplyNum ? q.OrderBy(e => e.Registration.SupplyNum)
                    : order == ArchiveCollectingStatusOrderConditionEnum.Name ? q.OrderBy(e => e.PersonalInfo.Name)
                    : q.OrderBy(e => e.Registration.DateCollected);
                return sorted.Skip(offset * limit).Take(limit).ToList().Select(ToExamDto<IntradayPlysicalExamDTO>).ToList();
            }
        }

        /// <summary>One page of the donors registered from..to, each with its latest registration's check results.</summary>
        public IList<LatestPersonPhysicalExamDTO> GetAllLatestPersonPhysicalExam(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn)
        {
            using (var db = NewContext())
            {
                // The whole range is read into memory latest first, and GroupBy keeps its groups
                // in order of first appearance, so g.First() is each donor's latest registration
                // and the list stays ordered by those.
                var latest = Registered(db, crteria, cardSn, from, to).OrderByDescending(e => e.Registration.DateCollected).ToList()
                    .GroupBy(e => e.Archive.Id).Select(g => g.First()).ToList();
                // total counts donors, not registrations, and paging happens in memory.
                total = latest.Count;
                return latest.Skip(offset * limit).Take(limit).Select(ToExamDto<LatestPersonPhysicalExamDTO>).ToList();
            }
        }
    }

    /// <summary>Copies the values of the same-name, same-type simple properties (no entities, DTOs or lists)
    /// from source to target, except the names given.</summary>
    internal static class PropertyCopy
    {
        /// <summary>
        /// Returns target unchanged for a null source. A property is copied only when the source
        /// has a readable property of the same name and exactly the same type, and that type is a
        /// value type or string; so an int? source property does not fill an int target. The except
        /// names are compared case-sensitively.
        /// </summary>
        public static T To<T>(object source, T target, params string[] except)
        {
            if (source == null) return target;
            var values = source.GetType().GetProperties().Where(p => p.CanRead).ToDictionary(p => p.Name);
            foreach (var p in target.GetType().GetProperties().Where(p => p.CanWrite && !except.Contains(p.Name)))
                if (values.TryGetValue(p.Name, out var f) && f.PropertyType == p.PropertyType && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
                    p.SetValue(target, f.GetValue(source));
            return target;
        }
    }
}
