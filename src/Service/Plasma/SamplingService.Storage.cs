using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.Warehouse;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface ISamplingService
    {
        BloodSampleDTO GetSample(string sampleNum);
        int GetBloodSampleCountByPackageIds(List<Guid> packageIds);
        IList<BloodSampleDTO> GetSampleCanWarehouseOutBySampleType(DateTime from, DateTime to, int? sampleType, int? plasmaType, int offset, int limit, out int total);
        IList<BloodSampleDTO> GetSampleByid(Guid warehouseOutId);
        BloodSampleDTO WarehouseRemoveSampleBySampleId(Guid sampleId);
        bool AddSampleToWareHouseOutBillNum(WarehouseOutDTO dto);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class SamplingService
    {
        /// <summary>The samples that can leave the warehouse on their own (血样出库): received, not boxed, on no out bill.</summary>
        internal static IQueryable<BloodSample> CanWarehouseOut(PowerContext db) =>
            db.BloodSamples.Where(s => s.SampleState == SampleStateEnum.Received && s.PackageId == null && s.WarehouseOutId == null);

        private static BloodSampleDTO WithArchive(PowerContext db, BloodSample s) =>
            ToDto(s, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid));

        /// <summary>The sample of the number with its archive; SampleNotFoundException when there is none.</summary>
        public BloodSampleDTO GetSample(string sampleNum)
        {
            using (var db = NewContext())
                return WithArchive(db, db.BloodSamples.FirstOrDefault(s => s.SampleNum == sampleNum) ?? throw new SampleNotFoundException(sampleNum));
        }

        public int GetBloodSampleCountByPackageIds(List<Guid> packageIds)
        {
            using (var db = NewContext())
                return db.BloodSamples.Count(s => s.PackageId != null && packageIds.Contains(s.PackageId.Value));
        }

        /// <summary>One page of the samples collected from..to that can go out (of the sample and plasma type when given), newest first.</summary>
        public IList<BloodSampleDTO> GetSampleCanWarehouseOutBySampleType(DateTime from, DateTime to, int? sampleType, int? plasmaType, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var q = CanWarehouseOut(db).Where(s => s.CollectDate >= @from && s.CollectDate <= to);
                if (sampleType.HasValue) { var type = (SampleTypeEnum)sampleType.Value; q = q.Where(s => s.SampleType == type); }
                if (plasmaType.HasValue) q = q.Where(s => s.PlasmaType == plasmaType.Value);
                total = q.Count();
                return q.OrderByDescending(s => s.CollectDate).Skip(offset * limit).Take(limit).ToList().Select(s => WithArchive(db, s)).ToList();
            }
        }

        /// <summary>The samples of the out bill.</summary>
        public IList<BloodSampleDTO> GetSampleByid(Guid warehouseOutId)
        {
            using (var db = NewContext())
                return db.BloodSamples.Where(s => s.WarehouseOutId == warehouseOutId).ToList().Select(s => WithArchive(db, s)).ToList();
        }

        /// <summary>Takes the sample off its out bill (not audited); null when it is on none.</summary>
        public BloodSampleDTO WarehouseRemoveSampleBySampleId(Guid sampleId)
        {
            using (var db = NewContext())
            {
                var s = db.BloodSamples.FirstOrDefault(e => e.Id == sampleId);
                var billId = s?.WarehouseOutId;
                if (billId == null || db.WarehouseOuts.Any(w => w.Id == billId && w.Status == WarehouseBillStatusEnum.Audit)) return null;
                s.WarehouseOutId = null;
                s.Updated = DateTime.Now;
                db.SaveChanges();
                return ToDto(s);
            }
        }

        /// <summary>Puts the samples (dto.BloodSamples), all able to go out, on the out bill dto.AddBoxToWarehouseOutId; false when the bill
        /// is missing or audited or one of them can't.</summary>
        public bool AddSampleToWareHouseOutBillNum(WarehouseOutDTO dto)
        {
            var ids = (dto.BloodSamples ?? new List<BloodSampleDTO>()).Select(s => s.Id).ToList();
            using (var db = NewContext())
            {
                var bill = db.WarehouseOuts.FirstOrDefault(w => w.Id == dto.AddBoxToWarehouseOutId);
                var samples = CanWarehouseOut(db).Where(s => ids.Contains(s.Id)).ToList();
                if (bill == null || bill.Status == WarehouseBillStatusEnum.Audit || ids.Count == 0 || samples.Count != ids.Count) return false;
                foreach (var s in samples) s.WarehouseOutId = bill.Id;
                return db.SaveChanges() > 0;
            }
        }
    }
}
