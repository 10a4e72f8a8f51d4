/*
 * Two read-only lookups: every vaccine ordered by name, and every station's id and name. Both
 * project straight into DTOs inside the query, so only the listed columns are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.Vaccine;

namespace CALNELIA.Service.Interface
{
    public partial interface IVaccineService { IList<VaccineDTO> GetAllVaccines(); }
    public interface IStationInfoService { IList<StationInfoDTO> GetStationInfo(); }

    public partial class VaccineService : ServiceBase, IVaccineService
    {
        public VaccineService(Guid userId) : base(userId) { }

        public IList<VaccineDTO> GetAllVaccines()
        {
            // The object initializer is translated to SQL, so the DTOs are built with no entity
            // being materialized.
            using (var db = NewContext())
                return db.Vaccines.OrderBy(v => v.Name).Select(v => new VaccineDTO { Id = v.Id, Name = v.Name, Type = v.Type, Times = v.Times }).ToList();
        }
    }

    public class StationInfoService : ServiceBase, IStationInfoService
    {
        public StationInfoService(Guid userId) : base(userId) { }

        public IList<StationInfoDTO> GetStationInfo()
        {
            // No ordering is applied, so the database decides the order of the rows.
            using (var db = NewContext())
                return db.StationInfos.Select(s => new StationInfoDTO { Id = s.Id, StationName = s.StationName }).ToList();
        }
    }
}
