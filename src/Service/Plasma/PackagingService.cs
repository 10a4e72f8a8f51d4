using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.Warehouse;
using CALNELIA.Redis;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public interface IPackagingService
    {
        bool OnWeigh(PlasmaDTO dto, string userName, string deptCode, string deptName, out bool poorMatch);
        bool OnWeighWithSample(PlasmaDTO dto, string userName, string deptCode, string deptName);
        bool CreateSample(Guid plasmaId, string reweightOperator, string branchCode, string branch);
        IList<PackageDTO> GetPackages(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string boxNo,
            int? unCheck, string packAddressCode, bool withDetail, WarehouseOutTypeEnum type);
        PackageDTO GetPackage(Guid id, bool withDetail = true);
        PackageDTO GetLastestPackageInType(int plasmaType, string deptCode, DateTime created, WarehouseOutTypeEnum type, bool isNotchecked = false);
        int ItemNum();
        int GetBoxIndex(string prefix);
        PackageDTO CreateEditPackage(PackageDTO dto);
        PackageDTO EditPackage(PackageDTO dto);
        IList<PlasmaDTO> GetPlasmaInBoxNo(string boxNo);
        IList<BloodSampleDTO> GetBloodSampleInBoxNo(string boxNo);
        bool PutPlasmaInBox(string supplySn, Guid packageId, string packer);
        bool PutBloodSampleInBox(string sampleNum, Guid packageId, string packer);
        bool UnPackage(Guid plasmaId, Guid packageId);
        bool UnPackageInBloodSampleId(Guid sampleId, Guid packageId);
        bool AddBoxToWareHouseOutBillNum(WarehouseOutDTO dto);
    }
}

namespace CALNELIA.Service.Plasma
{
    /// <summary>
    /// Weighing (复称) the bags and packing bags or samples into boxes (装箱). A box takes items of one kind (Type), plasma type,
    /// department and year; ItemNum (the setting PackageItemNum) of them fill it; it takes none once in the warehouse. The
    /// count of a box's bags is kept in Redis ("PackNum:{BoxNo}") for the packing page.
    /// </summary>
    public class PackagingService : ServiceBase, IPackagingService
    {
        public PackagingService(Guid userId) : base(userId) { }

        /// <summary>The box without its items, with its out bill; null when e is null.</summary>
        internal static PackageDTO ToDto(PowerContext db, Package e)
        {
            var dto = e.CopyTo(new PackageDTO());
            if (e?.WarehouseOutId != null) dto.WareHouseOutBill = db.WarehouseOuts.FirstOrDefault(w => w.Id == e.WarehouseOutId).CopyTo(new WarehouseOutDTO());
            return dto;
        }

        /// <summary>The box with its bags and samples in packing order; withDetail: the bags with their registrations, archives
        /// and tests, the samples with their archives.</summary>
        internal static PackageDTO Full(PowerContext db, Package e, bool withDetail)
        {
            var dto = ToDto(db, e);
            dto.Plasma = db.Plasmas.Where(p => p.PackageId == e.Id && !p.Deleted).OrderBy(p => p.PackageOrderNum).ToList()
                .Select(p => withDetail ? PlasmaService.ToDto(db, p) : p.CopyTo(new PlasmaDTO())).ToList();
            dto.BloodSamples = db.BloodSamples.Where(s => s.PackageId == e.Id).OrderBy(s => s.PackageOrderNum).ToList()
                .Select(s => SamplingService.ToDto(s, withDetail ? db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid) : null)).ToList();
            return dto;
        }

        /// <summary>The ids of the boxes holding the bag or sample of the number; NotFoundException ("plasma") when none does.</summary>
        internal static List<Guid> Holding(PowerContext db, string supplySn)
        {
            var ids = db.Plasmas.Where(p => p.SupplySn == supplySn && !p.Deleted && p.PackageId != null).Select(p => p.PackageId.Value).ToList()
                .Concat(db.BloodSamples.Where(s => (s.SupplyNum == supplySn || s.SampleNum == supplySn) && s.PackageId != null).Select(s => s.PackageId.Value).ToList())
                .ToList();
            return ids.Count > 0 ? ids : throw new NotFoundException("plasma " + supplySn);
        }

        /// <summary>Keeps the count of the box's bags in Redis.</summary>
        internal static void CountPack(PowerContext db, Guid? packageId)
        {
            var box = db.Packages.FirstOrDefault(b => b.Id == packageId);
            if (box != null) CacheHelper.GetInstance().Set("PackNum:" + box.BoxNo, db.Plasmas.Count(p => p.PackageId == box.Id && !p.Deleted));
        }

        /// <summary>Saves the bag's reweighed volume, by dto.ReweightOperator (else the user) at the department: the bag is then
        /// in the station and, unless scrapped, usable (待打包). poorMatch: its registration has no sample, so its braid (血辫) is to
        /// be sampled. False when the bag is missing or packed.</summary>
        public bool OnWeigh(PlasmaDTO dto, string userName, string deptCode, string deptName, out bool poorMatch)
        {
            poorMatch = false;
            using (var db = NewContext())
            {
                var p = db.Plasmas.FirstOrDefault(e => e.Id == dto.Id && !e.Deleted);
                if (p == null || p.PackageId != null) return false;
                p.ReweightVolume = dto.ReweightVolume;
                p.ReweightOperator = string.IsNullOrWhiteSpace(dto.ReweightOperator) ? userName : dto.ReweightOperator.Trim();
                p.ReweightDate = p.Updated = DateTime.Now;
                p.ReweightBranchCode = deptCode;
                p.ReweightBranch = deptName;
                p.BloodLocation = BloodLocationEnum.PlasmaStation;
                if (p.BloodStatus == BloodStatusEnum.NoBlood) p.BloodStatus = BloodStatusEnum.Normal;
                poorMatch = !db.Registrations.Any(r => r.Id == p.RegistrationId && r.BloodSampleId != null);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Weighs the bag and samples its braid when its registration has no sample.</summary>
        public bool OnWeighWithSample(PlasmaDTO dto, string userName, string deptCode, string deptName)
        {
            if (!OnWeigh(dto, userName, deptCode, deptName, out var poorMatch)) return false;
            if (poorMatch) CreateSample(dto.Id, string.IsNullOrWhiteSpace(dto.ReweightOperator) ? userName : dto.ReweightOperator, deptCode, deptName);
            return true;
        }

        /// <summary>Takes the exam sample (体检血样) of the bag's registration from its braid, collected now by the operator; false
        /// when the bag is missing or its registration has a sample already.</summary>
        public bool CreateSample(Guid plasmaId, string reweightOperator, string branchCode, string branch)
        {
            Database.Entity.Plasma p;
            using (var db = NewContext())
            {
                p = db.Plasmas.FirstOrDefault(e => e.Id == plasmaId && !e.Deleted);
                if (p == null || db.Registrations.Any(r => r.Id == p.RegistrationId && r.BloodSampleId != null)) return false;
            }
            var now = DateTime.Now;
            new SamplingService(UserId).CreateSample(new BloodSampleDTO
            {
                Archiveid = p.ArchiveId, RegistrationId = p.RegistrationId, SampleType = SampleTypeEnum.Registration, CollectDate = now,
                CollectOperator = reweightOperator, Creator = reweightOperator, CollectOrgId = branchCode, CollectDeptName = branch, Created = now
            });
            return true;
        }

        /// <summary>One page of the boxes of the type, newest first: those holding the bag or sample of supplySn, those whose number
        /// holds boxNo, else those made from..to; unCheck 1: not in the warehouse yet, 0: in it; of the department when given.
        /// NotFoundException ("plasma", "package") when no box holds the number or matches boxNo.</summary>
        public IList<PackageDTO> GetPackages(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string boxNo,
            int? unCheck, string packAddressCode, bool withDetail, WarehouseOutTypeEnum type)
        {
            using (var db = NewContext())
            {
                var q = db.Packages.Where(p => p.Type == type);
                if (!string.IsNullOrWhiteSpace(supplySn))
                {
                    var ids = Holding(db, supplySn.Trim());
                    q = q.Where(p => ids.Contains(p.Id));
                }
                else if (!string.IsNullOrWhiteSpace(boxNo))
                {
                    var no = boxNo.Trim();
                    q = q.Where(p => p.BoxNo.Contains(no));
                    if (!q.Any()) throw new NotFoundException("package " + no);
                }
                else q = q.Where(p => p.Created >= @from && p.Created <= to);
                if (unCheck == 1) q = q.Where(p => p.WarehouseInId == null);
                if (unCheck == 0) q = q.Where(p => p.WarehouseInId != null);
                if (!string.IsNullOrWhiteSpace(packAddressCode)) q = q.Where(p => p.PackAddressCode == packAddressCode);
                total = q.Count();
                return q.OrderByDescending(p => p.Created).Skip(offset * limit).Take(limit).ToList().Select(p => Full(db, p, withDetail)).ToList();
            }
        }

        /// <summary>The box with its items; NotFoundException ("package") when there is none.</summary>
        public PackageDTO GetPackage(Guid id, bool withDetail = true)
        {
            using (var db = NewContext())
                return Full(db, db.Packages.FirstOrDefault(p => p.Id == id) ?? throw new NotFoundException("package " + id), withDetail);
        }

        /// <summary>The department's latest box of the kind and plasma type made in the item's (created) year, not in the warehouse
        /// when isNotchecked; NotFoundException ("package") when there is none.</summary>
        public PackageDTO GetLastestPackageInType(int plasmaType, string deptCode, DateTime created, WarehouseOutTypeEnum type, bool isNotchecked = false)
        {
            var from = new DateTime(created.Year, 1, 1);
            var to = from.AddYears(1);
            using (var db = NewContext())
            {
                var q = db.Packages.Where(p => p.PlasmaType == plasmaType && p.PackAddressCode == deptCode && p.Type == type && p.Created >= @from && p.Created < to);
                if (isNotchecked) q = q.Where(p => p.WarehouseInId == null);
                return Full(db, q.OrderByDescending(p => p.Created).ThenByDescending(p => p.BoxNo).FirstOrDefault() ?? throw new NotFoundException("package"), true);
            }
        }

        public int ItemNum() => ServiceManagerFactory.CreateSettingService(UserId).GetIntValue(SettingKeyEnum.PackageItemNum);

        /// <summary>The index of the next box whose number starts with the prefix.</summary>
        public int GetBoxIndex(string prefix)
        {
            using (var db = NewContext())
                return db.Packages.Count(p => p.BoxNo.StartsWith(prefix)) + 1;
        }

        /// <summary>Saves a new, empty box (or the box's changes when it exists).</summary>
        public PackageDTO CreateEditPackage(PackageDTO dto)
        {
            using (var db = NewContext())
            {
                if (db.Packages.Any(p => p.Id == dto.Id)) return EditPackage(dto);
                var e = dto.CopyTo(new Package(), "CountWeight", "WarehouseInId", "WarehouseOutId");
                e.Id = Guid.NewGuid();
                if (e.Created == default(DateTime)) e.Created = DateTime.Now;
                if (e.DateCollected == default(DateTime)) e.DateCollected = e.Created;
                e.LastModified = DateTime.Now;
                db.Packages.Add(e);
                db.SaveChanges();
                CountPack(db, e.Id);
                return ToDto(db, e);
            }
        }

        /// <summary>Saves what the box page edits (how many it takes, its date); the box with its items.</summary>
        public PackageDTO EditPackage(PackageDTO dto)
        {
            using (var db = NewContext())
            {
                var e = db.Packages.FirstOrDefault(p => p.Id == dto.Id) ?? throw new NotFoundException("package " + dto.Id);
                if (dto.ItemNum > 0) e.ItemNum = dto.ItemNum;
                if (dto.DateCollected != default(DateTime)) e.DateCollected = dto.DateCollected;
                e.LastModified = DateTime.Now;
                db.SaveChanges();
                return Full(db, e, true);
            }
        }

        private static Package Box(PowerContext db, string boxNo) =>
            db.Packages.FirstOrDefault(p => p.BoxNo == boxNo) ?? throw new NotFoundException("package " + boxNo);

        public IList<PlasmaDTO> GetPlasmaInBoxNo(string boxNo)
        {
            using (var db = NewContext())
                return Full(db, Box(db, boxNo), true).Plasma;
        }

        public IList<BloodSampleDTO> GetBloodSampleInBoxNo(string boxNo)
        {
            using (var db = NewContext())
                return Full(db, Box(db, boxNo), true).BloodSamples;
        }

        /// <summary>The first free place of the box.</summary>
        private static int Place(IList<int?> taken)
        {
            var place = 1;
            while (taken.Contains(place)) place++;
            return place;
        }

        /// <summary>Packs the bag into the box (its first free place; 冻存编号 box number and place) by the packer; false when the
        /// bag is packed already. NotFoundException ("package", "plasma") when either is missing.</summary>
        public bool PutPlasmaInBox(string supplySn, Guid packageId, string packer)
        {
            using (var db = NewContext())
            {
                var box = db.Packages.FirstOrDefault(b => b.Id == packageId) ?? throw new NotFoundException("package " + packageId);
                var p = db.Plasmas.FirstOrDefault(e => e.SupplySn == supplySn && !e.Deleted) ?? throw new NotFoundException("plasma " + supplySn);
                if (p.PackageId != null) return false;
                p.PackageOrderNum = Place(db.Plasmas.Where(e => e.PackageId == box.Id && !e.Deleted).Select(e => e.PackageOrderNum).ToList());
                p.PackageId = box.Id;
                p.PackNum = box.BoxNo + p.PackageOrderNum.Value.ToString("D2");
                p.Packer = packer;
                p.PackDate = p.ScanTime = p.Updated = box.LastModified = DateTime.Now;
                box.CountWeight += p.ReweightVolume;
                db.SaveChanges();
                CountPack(db, box.Id);
                return true;
            }
        }

        /// <summary>Packs the sample into the box as PutPlasmaInBox a bag; NotFoundException ("package") or SampleNotFoundException.</summary>
        public bool PutBloodSampleInBox(string sampleNum, Guid packageId, string packer)
        {
            using (var db = NewContext())
            {
                var box = db.Packages.FirstOrDefault(b => b.Id == packageId) ?? throw new NotFoundException("package " + packageId);
                var s = db.BloodSamples.FirstOrDefault(e => e.SampleNum == sampleNum) ?? throw new SampleNotFoundException(sampleNum);
                if (s.PackageId != null) return false;
                s.PackageOrderNum = Place(db.BloodSamples.Where(e => e.PackageId == box.Id).Select(e => e.PackageOrderNum).ToList());
                s.PackageId = box.Id;
                s.PackNum = box.BoxNo + s.PackageOrderNum.Value.ToString("D2");
                s.Packer = packer;
                s.PackDate = s.Updated = box.LastModified = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Takes the bag out of the box; false when it is not in the box or the box is on an out bill.</summary>
        public bool UnPackage(Guid plasmaId, Guid packageId)
        {
            using (var db = NewContext())
            {
                var box = db.Packages.FirstOrDefault(b => b.Id == packageId);
                var p = db.Plasmas.FirstOrDefault(e => e.Id == plasmaId && e.PackageId == packageId && !e.Deleted);
                if (box == null || p == null || box.WarehouseOutId != null) return false;
                box.CountWeight -= p.ReweightVolume;
                box.LastModified = p.Updated = DateTime.Now;
                p.PackageId = null;
                p.PackageOrderNum = null;
                p.PackNum = p.Packer = null;
                p.PackDate = null;
                db.SaveChanges();
                CountPack(db, box.Id);
                return true;
            }
        }

        /// <summary>Takes the sample out of the box as UnPackage a bag.</summary>
        public bool UnPackageInBloodSampleId(Guid sampleId, Guid packageId)
        {
            using (var db = NewContext())
            {
                var box = db.Packages.FirstOrDefault(b => b.Id == packageId);
                var s = db.BloodSamples.FirstOrDefault(e => e.Id == sampleId && e.PackageId == packageId);
                if (box == null || s == null || box.WarehouseOutId != null) return false;
                box.LastModified = s.Updated = DateTime.Now;
                s.PackageId = null;
                s.PackageOrderNum = null;
                s.PackNum = s.Packer = null;
                s.PackDate = null;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Puts the boxes (dto.Packages), all in the warehouse, on the out bill dto.AddBoxToWarehouseOutId; false when the
        /// bill is missing or audited or a box is not in the warehouse.</summary>
        public bool AddBoxToWareHouseOutBillNum(WarehouseOutDTO dto)
        {
            var ids = (dto.Packages ?? new List<PackageDTO>()).Select(p => p.Id).ToList();
            using (var db = NewContext())
            {
                var bill = db.WarehouseOuts.FirstOrDefault(w => w.Id == dto.AddBoxToWarehouseOutId);
                var boxes = WarehouseService.InWarehouse(db).Where(p => ids.Contains(p.Id)).ToList();
                if (bill == null || bill.Status == WarehouseBillStatusEnum.Audit || ids.Count == 0 || boxes.Count != ids.Count) return false;
                foreach (var b in boxes) b.WarehouseOutId = bill.Id;
                return db.SaveChanges() > 0;
            }
        }
    }
}
