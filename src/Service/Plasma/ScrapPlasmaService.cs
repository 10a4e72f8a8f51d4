using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.ScrapPlasma;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IScrapPlasmaService
    {
        IList<ScrapPlasmaRecordDTO> GetScrapPlasmaRecords(string crteria, string supplySn, DateTime from, DateTime to, int offset, int limit, out int total);
        ScrapPlasmaRecordDTO GetScrapPlasmaRecord(Guid id);
        ScrapPlasmaRecordDTO GetScrapPlasmaRecord(string supplyNum);
        ScrapPlasmaRecordDTO Create(ScrapPlasmaRecordDTO dto);
        bool Audit(Guid id);
        bool ReSave(Guid id);
        bool Delete(Guid id);
        int AutoScrapPlasma();
    }

    /// <summary>
    /// Scrapped bags (血浆报废). A usable bag (待打包) not at the client is scrapped: it leaves its box (the record keeps
    /// the box and place) and stands scrapped (未审核) until the scrap is undone (Delete, not once audited), which makes
    /// it usable again, back in its place when that is still free. An audit is taken back by ReSave.
    /// </summary>
    public class ScrapPlasmaService : ServiceBase, IScrapPlasmaService
    {
        public ScrapPlasmaService(Guid userId) : base(userId) { }

        private static ScrapPlasmaRecordDTO ToDto(PowerContext db, ScrapPlasmaRecord e)
        {
            var dto = e.CopyTo(new ScrapPlasmaRecordDTO());
            var plasma = db.Plasmas.FirstOrDefault(p => p.Id == e.PlasmaId);
            dto.Plasma = plasma == null ? null : PlasmaService.ToDto(db, plasma);
            dto.Name = dto.Plasma?.Registration?.Archive?.PersonalInfo?.Name;
            dto.AuditUserName = db.Users.Where(u => u.Id == e.AuditUserId).Select(u => u.Name).FirstOrDefault();
            return dto;
        }

        /// <summary>One page of the scraps dated from..to (of the bags in the box numbered crteria, of the supply number
        /// when given), newest first.</summary>
        public IList<ScrapPlasmaRecordDTO> GetScrapPlasmaRecords(string crteria, string supplySn, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var q = from e in db.ScrapPlasmaRecords
                        join p in db.Plasmas on e.PlasmaId equals p.Id
                        where e.ScrapDate >= @from && e.ScrapDate <= to
                        select new { e, p.PackNum, p.SupplySn };
                if (!string.IsNullOrWhiteSpace(crteria)) { var box = crteria.Trim(); q = q.Where(x => x.PackNum == box); }
                if (!string.IsNullOrWhiteSpace(supplySn)) { var sn = supplySn.Trim(); q = q.Where(x => x.SupplySn == sn); }
                total = q.Count();
                return q.OrderByDescending(x => x.e.ScrapDate).Skip(offset * limit).Take(limit).Select(x => x.e).ToList().Select(e => ToDto(db, e)).ToList();
            }
        }

        /// <summary>The scrap; EntityNotExistException when there is none.</summary>
        public ScrapPlasmaRecordDTO GetScrapPlasmaRecord(Guid id)
        {
            using (var db = NewContext())
                return ToDto(db, db.ScrapPlasmaRecords.FirstOrDefault(e => e.Id == id) ?? throw new EntityNotExistException("ScrapPlasmaRecord " + id));
        }

        /// <summary>The latest scrap of the bag of the supply number; EntityNotExistException when there is none.</summary>
        public ScrapPlasmaRecordDTO GetScrapPlasmaRecord(string supplyNum)
        {
            using (var db = NewContext())
                return ToDto(db, (from e in db.ScrapPlasmaRecords
                                  join p in db.Plasmas on e.PlasmaId equals p.Id
                                  where p.SupplySn == supplyNum && !p.Deleted
                                  orderby e.Created descending
                                  select e).FirstOrDefault() ?? throw new EntityNotExistException("ScrapPlasmaRecord " + supplyNum));
        }

        private ScrapPlasmaRecord Scrap(PowerContext db, Database.Entity.Plasma plasma, ScrapPlasmaRecordDTO dto)
        {
            var e = dto.CopyTo(new ScrapPlasmaRecord());
            e.Id = Guid.NewGuid();
            e.PlasmaId = plasma.Id;
            e.Created = DateTime.Now;
            if (e.ScrapDate == default(DateTime)) e.ScrapDate = e.Created;
            e.CreatorId = UserId;
            e.PackageId = plasma.PackageId;
            e.PackNum = plasma.PackageOrderNum;
            e.IsAudit = false;
            e.AuditUserId = null;
            e.AuditTime = null;
            plasma.BloodStatus = BloodStatusEnum.未审核;
            plasma.PackageId = null;
            plasma.PackageOrderNum = null;
            plasma.Updated = e.Created;
            return db.ScrapPlasmaRecords.Add(e);
        }

        /// <summary>Scraps the usable bag dto.PlasmaId; the scrap, or null when the bag can't be scrapped.</summary>
        public ScrapPlasmaRecordDTO Create(ScrapPlasmaRecordDTO dto)
        {
            using (var db = NewContext())
            {
                var plasma = db.Plasmas.FirstOrDefault(p => p.Id == dto.PlasmaId && !p.Deleted);
                if (plasma == null || plasma.BloodStatus != BloodStatusEnum.待打包 || plasma.BloodLocation == BloodLocationEnum.客户) return null;
                var e = Scrap(db, plasma, dto);
                db.SaveChanges();
                PackagingService.CountPack(db, e.PackageId);
                return e.CopyTo(new ScrapPlasmaRecordDTO());
            }
        }

        private bool Change(Guid id, bool audited, Action<ScrapPlasmaRecord> change)
        {
            using (var db = NewContext())
            {
                var e = db.ScrapPlasmaRecords.FirstOrDefault(x => x.Id == id);
                if (e == null || e.IsAudit != audited) return false;
                change(e);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Audits the scrap; false when it is missing or audited already.</summary>
        public bool Audit(Guid id) => Change(id, false, e =>
        {
            e.IsAudit = true;
            e.AuditUserId = UserId;
            e.AuditTime = DateTime.Now;
        });

        /// <summary>Takes the audit back; false when the scrap is missing or not audited.</summary>
        public bool ReSave(Guid id) => Change(id, true, e =>
        {
            e.IsAudit = false;
            e.AuditUserId = null;
            e.AuditTime = null;
        });

        /// <summary>Undoes the scrap (not audited): the bag is usable again, in its box place when that is free.</summary>
        public bool Delete(Guid id)
        {
            using (var db = NewContext())
            {
                var e = db.ScrapPlasmaRecords.FirstOrDefault(x => x.Id == id);
                if (e == null || e.IsAudit) return false;
                var plasma = db.Plasmas.FirstOrDefault(p => p.Id == e.PlasmaId);
                if (plasma != null)
                {
                    plasma.BloodStatus = BloodStatusEnum.待打包;
                    if (e.PackageId.HasValue && e.PackNum.HasValue
                        && !db.Plasmas.Any(p => p.PackageId == e.PackageId && p.PackageOrderNum == e.PackNum && !p.Deleted))
                    {
                        plasma.PackageId = e.PackageId;
                        plasma.PackageOrderNum = e.PackNum;
                    }
                    plasma.Updated = DateTime.Now;
                }
                db.ScrapPlasmaRecords.Remove(e);
                var saved = db.SaveChanges() > 0;
                PackagingService.CountPack(db, e.PackageId);
                return saved;
            }
        }

        /// <summary>
        /// Scraps the bags past their quarantine (检疫期): still in quarantine while their donor gave no plasma within the
        /// days a revisit sample may follow the last one (HowDaysFromLastPlasmaCanCreateRevistSample; 0 or less: none).
        /// Returns how many.
        /// </summary>
        public int AutoScrapPlasma()
        {
            var days = ServiceManagerFactory.CreateSettingService(UserId).GetIntValue(SettingKeyEnum.HowDaysFromLastPlasmaCanCreateRevistSample);
            if (days <= 0) return 0;
            var since = DateTime.Today.AddDays(-days);
            using (var db = NewContext())
            {
                var plasmas = SamplingService.Quarantined(db)
                    .Where(p => p.BloodStatus != BloodStatusEnum.未审核 && p.BloodLocation != BloodLocationEnum.客户
                                && !db.Plasmas.Any(q => q.ArchiveId == p.ArchiveId && !q.Deleted && q.DateCollected >= since)).ToList();
                var boxes = plasmas.Select(p => p.PackageId).Distinct().ToList();
                foreach (var p in plasmas) Scrap(db, p, new ScrapPlasmaRecordDTO { Handler = "系统", Reason = "超过检疫期自动报废" });
                db.SaveChanges();
                foreach (var box in boxes) PackagingService.CountPack(db, box);
                return plasmas.Count;
            }
        }
    }
}
