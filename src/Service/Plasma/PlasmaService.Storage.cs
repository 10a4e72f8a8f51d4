/*
 * Lists, reweighs and counts stored plasma bags, each method with its own context. A bag counts as
 * in the warehouse only when its package appears in WarehouseService.InWarehouse. Reweighing is
 * refused once PackageId is set, so whether a bag has a package separates the two stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaService
    {
        IList<PlasmaDTO> GetPlasmaList(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string station);
        IList<PlasmaDTO> GetPlasmaList(DateTime from, DateTime to, int offset, int limit, out int total, TestValidationResultEnum testResult);
        bool UpdateWeightPlasmaBagPlasmaInfo(PlasmaDTO dto);
        int GetPlasmaCountByPackageIds(List<Guid> packageIds);
    }

    public partial class PlasmaService
    {
        /// <summary>
        /// Forwards to the wider GetPlasmaList overload, passing station and supplySn through and
        /// null for its other filters.
        /// </summary>
        public IList<PlasmaDTO> GetPlasmaList(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn, string station) =>
            GetPlasmaList(null, null, station, from, to, offset, limit, out total, null, supplySn);

        /// <summary>One page of the bags collected from..to, in boxes in the warehouse, of the test result (库存预警), newest first.</summary>
        public IList<PlasmaDTO> GetPlasmaList(DateTime from, DateTime to, int offset, int limit, out int total, TestValidationResultEnum testResult)
        {
            using (var db = NewContext())
            {
                // PackageId is nullable, so the box id is cast to Guid? for the join. Bags without
                // a package never match and are left out of both the page and total.
                var q = from p in db.Plasmas
                        join b in WarehouseService.InWarehouse(db) on p.PackageId equals (Guid?)b.Id
                        where !p.Deleted && p.TestResult == testResult && p.DateCollected >= @from && p.DateCollected <= to
                        select p;
                total = q.Count();
                // ToDto(db, p) runs per row after ToList and uses the same context, so it must
                // stay inside the using block. offset is a page index, so offset 1 with limit 50
                // returns rows 51 to 100.
                return q.OrderByDescending(p => p.DateCollected).Skip(offset * limit).Take(limit).ToList().Select(p => ToDto(db, p)).ToList();
            }
        }

        /// <summary>Saves the corrected reweighing (operator and volume) of a bag not packed yet; false otherwise.</summary>
        public bool UpdateWeightPlasmaBagPlasmaInfo(PlasmaDTO dto)
        {
            using (var db = NewContext())
            {
                var p = db.Plasmas.FirstOrDefault(e => e.Id == dto.Id && !e.Deleted);
                // A missing, deleted or already packed bag (PackageId set) returns false and
                // nothing is saved.
                if (p == null || p.PackageId != null) return false;
                p.ReweightOperator = dto.ReweightOperator;
                p.ReweightVolume = dto.ReweightVolume;
                p.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Deleted bags and bags without a package are not counted. An empty packageIds list gives
        /// 0.
        /// </summary>
        public int GetPlasmaCountByPackageIds(List<Guid> packageIds)
        {
            using (var db = NewContext())
                return db.Plasmas.Count(p => !p.Deleted && p.PackageId != null && packageIds.Contains(p.PackageId.Value));
        }
    }
}
