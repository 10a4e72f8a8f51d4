using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.Warehouse;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IWarehouseService
    {
        IList<WarehouseInDTO> GetAllWarehouseInBills(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string boxNo,
            string billNum, WarehouseOutTypeEnum type);
        IList<PackageDTO> GetAllPackageNoInWarehouse(int? plasmaType);
        bool CreateWarehouseInBill(WarehouseInDTO dto);
        WarehouseInDTO GetWarehouseIn(Guid id);
        WarehouseInDTO GetWarehouseInByBillNum(string billNum, bool withDetail);
        IList<WarehouseOutDTO> GetAllWarehouseOutBills(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string boxNo,
            string billNum, WarehouseOutTypeEnum type);
        IList<PackageDTO> GetAllPackageInWarehouse(int? plasmaType);
        bool CreateWarehouseOutBill(WarehouseOutDTO dto, bool isSample);
        WarehouseOutDTO GetWarehouseOut(Guid id);
        WarehouseOutDTO GetWarehouseOutByBillNum(string billNum, bool withDetail, bool isSample);
        WarehouseOutDTO AuditWareHouseOutBillNumById(Guid id, bool isSample, string conclusion);
        PackageDTO RemoveBoxByPackageId(Guid packageId);
        bool UpdateWarehouseOut(WarehouseOutDTO dto);
        string CreateSampleBillNum(int? plasmaType, int? sampleType, DateTime outDate, string warehouseOutYear);
    }

    /// <summary>
    /// The warehouse of finished boxes (成品库): an in bill takes packed boxes into it; an out bill takes boxes in it (or received
    /// samples, not boxed, one by one) out, for good once audited (the boxes and their bags are then at the client, 已出库).
    /// A box is in the warehouse while its location is InStorage and it is on no out bill.
    /// </summary>
    public class WarehouseService : ServiceBase, IWarehouseService
    {
        public WarehouseService(Guid userId) : base(userId) { }

        internal static IQueryable<Package> InWarehouse(PowerContext db) =>
            db.Packages.Where(p => p.BloodLocation == BloodLocationEnum.InStorage && p.WarehouseOutId == null);

        private string UserName(PowerContext db) => db.Users.Where(u => u.Id == UserId).Select(u => u.Name).FirstOrDefault();

        private static WarehouseInDTO ToDto(PowerContext db, WarehouseIn w, bool withDetail)
        {
            var dto = w.CopyTo(new WarehouseInDTO());
            dto.Packages = db.Packages.Where(p => p.WarehouseInId == w.Id).OrderBy(p => p.BoxNo).ToList().Select(p => PackagingService.Full(db, p, withDetail)).ToList();
            return dto;
        }

        private static WarehouseOutDTO ToDto(PowerContext db, WarehouseOut w, bool withDetail)
        {
            var dto = w.CopyTo(new WarehouseOutDTO());
            dto.Packages = db.Packages.Where(p => p.WarehouseOutId == w.Id).OrderBy(p => p.BoxNo).ToList().Select(p => PackagingService.Full(db, p, withDetail)).ToList();
            dto.BloodSamples = db.BloodSamples.Where(s => s.WarehouseOutId == w.Id).OrderBy(s => s.SampleNum).ToList()
                .Select(s => SamplingService.ToDto(s, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid))).ToList();
            return dto;
        }

        /// <summary>The ids of the bills (out bills when isOut) holding the bag (or sample) of supplySn and the box numbered like boxNo
        /// (for bills of samples: the sample of that number); null when neither is asked for. NotFoundException ("plasma", "package",
        /// "sample") when nothing has that number.</summary>
        private static List<Guid> Holding(PowerContext db, string supplySn, string boxNo, bool isOut, bool samples)
        {
            if (string.IsNullOrWhiteSpace(supplySn) && string.IsNullOrWhiteSpace(boxNo)) return null;
            var sn = supplySn?.Trim();
            var no = boxNo?.Trim();
            if (samples)
            {
                IQueryable<BloodSample> s = db.BloodSamples;
                if (!string.IsNullOrEmpty(sn) && !(s = s.Where(x => x.SupplyNum == sn)).Any()) throw new NotFoundException("plasma " + sn);
                if (!string.IsNullOrEmpty(no) && !(s = s.Where(x => x.SampleNum == no)).Any()) throw new NotFoundException("sample " + no);
                return s.Where(x => x.WarehouseOutId != null).Select(x => x.WarehouseOutId.Value).ToList();
            }
            IQueryable<Package> q = db.Packages;
            if (!string.IsNullOrEmpty(sn))
            {
                var ids = PackagingService.Holding(db, sn);
                q = q.Where(p => ids.Contains(p.Id));
            }
            if (!string.IsNullOrEmpty(no) && !(q = q.Where(p => p.BoxNo.Contains(no))).Any()) throw new NotFoundException("package " + no);
            return (isOut ? q.Where(p => p.WarehouseOutId != null).Select(p => p.WarehouseOutId.Value) : q.Where(p => p.WarehouseInId != null).Select(p => p.WarehouseInId.Value)).ToList();
        }

        /// <summary>One page of the in bills of the type, newest first: those holding the bag of supplySn or the box like boxNo, those
        /// numbered like billNum, else those made from..to. NotFoundException ("plasma", "package", "BillNum") when nothing matches.</summary>
        public IList<WarehouseInDTO> GetAllWarehouseInBills(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string boxNo,
            string billNum, WarehouseOutTypeEnum type)
        {
            using (var db = NewContext())
            {
                var q = db.WarehouseIns.Where(w => w.Type == type);
                var ids = Holding(db, supplySn, boxNo, false, false);
                if (ids != null) q = q.Where(w => ids.Contains(w.Id));
                if (!string.IsNullOrWhiteSpace(billNum))
                {
                    var bn = billNum.Trim();
                    if (!(q = q.Where(w => w.BillNum.Contains(bn))).Any()) throw new NotFoundException("BillNum " + bn);
                }
                else if (ids == null) q = q.Where(w => w.Created >= @from && w.Created <= to);
                total = q.Count();
                return q.OrderByDescending(w => w.Created).Skip(offset * limit).Take(limit).ToList().Select(w => ToDto(db, w, false)).ToList();
            }
        }

        /// <summary>The boxes holding something that are not in the warehouse yet (of the plasma type when given).</summary>
        public IList<PackageDTO> GetAllPackageNoInWarehouse(int? plasmaType)
        {
            using (var db = NewContext())
            {
                var q = db.Packages.Where(p => p.WarehouseInId == null
                                               && (db.Plasmas.Any(x => x.PackageId == p.Id && !x.Deleted) || db.BloodSamples.Any(x => x.PackageId == p.Id)));
                if (plasmaType.HasValue) q = q.Where(p => p.PlasmaType == plasmaType.Value);
                return q.OrderByDescending(p => p.BoxNo).ToList().Select(p => PackagingService.Full(db, p, false)).ToList();
            }
        }

        /// <summary>Saves the in bill, by the user, of the boxes (dto.Packages), which go into the warehouse; false when one of them is
        /// missing or in it already.</summary>
        public bool CreateWarehouseInBill(WarehouseInDTO dto)
        {
            var ids = (dto.Packages ?? new List<PackageDTO>()).Select(p => p.Id).ToList();
            using (var db = NewContext())
            {
                var boxes = db.Packages.Where(p => ids.Contains(p.Id) && p.WarehouseInId == null).ToList();
                if (ids.Count == 0 || boxes.Count != ids.Count) return false;
                var bill = dto.CopyTo(new WarehouseIn());
                bill.Id = Guid.NewGuid();
                bill.Operator = bill.Operator ?? UserName(db);
                foreach (var b in boxes)
                {
                    b.WarehouseInId = bill.Id;
                    b.BloodLocation = BloodLocationEnum.InStorage;
                    b.LastModified = DateTime.Now;
                }
                db.WarehouseIns.Add(bill);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The in bill with its boxes and their bags; NotFoundException ("BillNum") when there is none.</summary>
        public WarehouseInDTO GetWarehouseIn(Guid id)
        {
            using (var db = NewContext())
                return ToDto(db, db.WarehouseIns.FirstOrDefault(w => w.Id == id) ?? throw new NotFoundException("BillNum " + id), true);
        }

        public WarehouseInDTO GetWarehouseInByBillNum(string billNum, bool withDetail)
        {
            using (var db = NewContext())
                return ToDto(db, db.WarehouseIns.FirstOrDefault(w => w.BillNum == billNum) ?? throw new NotFoundException("BillNum " + billNum), withDetail);
        }

        /// <summary>One page of the out bills of the type as GetAllWarehouseInBills (for bills of samples boxNo is a sample number).</summary>
        public IList<WarehouseOutDTO> GetAllWarehouseOutBills(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string boxNo,
            string billNum, WarehouseOutTypeEnum type)
        {
            using (var db = NewContext())
            {
                var q = db.WarehouseOuts.Where(w => w.Type == type);
                var ids = Holding(db, supplySn, boxNo, true, type == WarehouseOutTypeEnum.BloodSample);
                if (ids != null) q = q.Where(w => ids.Contains(w.Id));
                if (!string.IsNullOrWhiteSpace(billNum))
                {
                    var bn = billNum.Trim();
                    if (!(q = q.Where(w => w.BillNum.Contains(bn))).Any()) throw new NotFoundException("BillNum " + bn);
                }
                else if (ids == null) q = q.Where(w => w.Created >= @from && w.Created <= to);
                total = q.Count();
                return q.OrderByDescending(w => w.Created).Skip(offset * limit).Take(limit).ToList().Select(w => ToDto(db, w, false)).ToList();
            }
        }

        /// <summary>The boxes in the warehouse (of the plasma type when given).</summary>
        public IList<PackageDTO> GetAllPackageInWarehouse(int? plasmaType)
        {
            using (var db = NewContext())
            {
                var q = InWarehouse(db);
                if (plasmaType.HasValue) q = q.Where(p => p.PlasmaType == plasmaType.Value);
                return q.OrderByDescending(p => p.BoxNo).ToList().Select(p => PackagingService.Full(db, p, false)).ToList();
            }
        }

        /// <summary>Saves the out bill, by the user, of the boxes in the warehouse (dto.Packages), or of the samples that can go out
        /// (dto.BloodSamples, isSample); false when one of them can't.</summary>
        public bool CreateWarehouseOutBill(WarehouseOutDTO dto, bool isSample)
        {
            var ids = (isSample ? (dto.BloodSamples ?? new List<DTO.Plasma.BloodSampleMgmt.BloodSampleDTO>()).Select(s => s.Id)
                : (dto.Packages ?? new List<PackageDTO>()).Select(p => p.Id)).ToList();
            using (var db = NewContext())
            {
                var bill = dto.CopyTo(new WarehouseOut());
                bill.Id = Guid.NewGuid();
                bill.Operator = bill.Operator ?? UserName(db);
                if (isSample)
                {
                    var samples = SamplingService.CanWarehouseOut(db).Where(s => ids.Contains(s.Id)).ToList();
                    if (ids.Count == 0 || samples.Count != ids.Count) return false;
                    foreach (var s in samples) s.WarehouseOutId = bill.Id;
                }
                else
                {
                    var boxes = InWarehouse(db).Where(p => ids.Contains(p.Id)).ToList();
                    if (ids.Count == 0 || boxes.Count != ids.Count) return false;
                    foreach (var b in boxes) b.WarehouseOutId = bill.Id;
                }
                db.WarehouseOuts.Add(bill);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The out bill with its boxes (with their bags' details) and samples; NotFoundException ("BillNum") when none.</summary>
        public WarehouseOutDTO GetWarehouseOut(Guid id)
        {
            using (var db = NewContext())
                return ToDto(db, db.WarehouseOuts.FirstOrDefault(w => w.Id == id) ?? throw new NotFoundException("BillNum " + id), true);
        }

        public WarehouseOutDTO GetWarehouseOutByBillNum(string billNum, bool withDetail, bool isSample)
        {
            using (var db = NewContext())
                return ToDto(db, db.WarehouseOuts.Where(w => w.BillNum == billNum).ToList()
                    .FirstOrDefault(w => isSample == (w.Type == WarehouseOutTypeEnum.BloodSample)) ?? throw new NotFoundException("BillNum " + billNum), withDetail);
        }

        /// <summary>Audits the out bill with the conclusion: its boxes and their bags have left (at the client) unless it is a bill of
        /// samples. Null when the bill is missing or audited already.</summary>
        public WarehouseOutDTO AuditWareHouseOutBillNumById(Guid id, bool isSample, string conclusion)
        {
            using (var db = NewContext())
            {
                var bill = db.WarehouseOuts.FirstOrDefault(w => w.Id == id);
                if (bill == null || bill.Status == WarehouseBillStatusEnum.Audit) return null;
                bill.Status = WarehouseBillStatusEnum.Audit;
                bill.Conclusion = conclusion;
                bill.Updated = DateTime.Now;
                if (!isSample)
                {
                    foreach (var b in db.Packages.Where(p => p.WarehouseOutId == id).ToList())
                    {
                        b.BloodLocation = (BloodLocationEnum)PackageLocationEnum.OutStorage;
                        b.LastModified = bill.Updated;
                        foreach (var p in db.Plasmas.Where(x => x.PackageId == b.Id).ToList()) p.BloodLocation = b.BloodLocation;
                    }
                }
                db.SaveChanges();
                return ToDto(db, bill, false);
            }
        }

        /// <summary>Takes the box off its out bill (not audited), back into the warehouse; null when it is on none.</summary>
        public PackageDTO RemoveBoxByPackageId(Guid packageId)
        {
            using (var db = NewContext())
            {
                var box = db.Packages.FirstOrDefault(p => p.Id == packageId);
                var billId = box?.WarehouseOutId;
                if (billId == null || db.WarehouseOuts.Any(w => w.Id == billId && w.Status == WarehouseBillStatusEnum.Audit)) return null;
                box.WarehouseOutId = null;
                box.LastModified = DateTime.Now;
                db.SaveChanges();
                return PackagingService.ToDto(db, box);
            }
        }

        /// <summary>Saves the bill's counts and receiver.</summary>
        public bool UpdateWarehouseOut(WarehouseOutDTO dto)
        {
            using (var db = NewContext())
            {
                var bill = db.WarehouseOuts.FirstOrDefault(w => w.Id == dto.Id);
                if (bill == null) return false;
                bill.PlasmaCount = dto.PlasmaCount;
                bill.BloodSampleCount = dto.BloodSampleCount;
                bill.ReceivdOrg = dto.ReceivdOrg;
                bill.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The number of the next bill of samples of the sample type: the user's department code, the plasma type's short name,
        /// "Y", the sample type, the year (warehouseOutYear, else the out date's), then its sequence; empty when no sample type is chosen.</summary>
        public string CreateSampleBillNum(int? plasmaType, int? sampleType, DateTime outDate, string warehouseOutYear)
        {
            if (!sampleType.HasValue) return string.Empty;
            string dept;
            using (var db = NewContext())
                dept = db.Users.Where(u => u.Id == UserId).SelectMany(u => u.Depts).Select(d => d.Code).FirstOrDefault();
            var year = string.IsNullOrWhiteSpace(warehouseOutYear) ? (outDate == default(DateTime) ? DateTime.Now : outDate).Year.ToString() : warehouseOutYear;
            var prefix = dept + (PlasmaTypeShortNameEnum)(plasmaType ?? 0) + "Y" + sampleType.Value + year.Substring(2, 2);
            return prefix + ServiceManagerFactory.CreateSettingService(UserId).GetWarehouseOutBillNumPreview(prefix);
        }
    }
}
