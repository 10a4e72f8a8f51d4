/*
 * Records and lists cold-chain temperature and humidity readings. Both reads share Query, which
 * bounds RecordTime inclusively and filters on an exact point name, and ToDto, which copies each
 * stored field. The paged read sorts newest first and the full read oldest first.
 * CreateColdChainRecord stamps the creation time and the current user before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.ColdChain;

namespace CALNELIA.Service.Plasma
{
    public interface IColdChainRecordService
    {
        IList<ColdChainRecordDto> GetAllColdChainRecordList(string name, DateTime from, DateTime to, int offset, int limit, out int total);
        IList<ColdChainRecordDto> GetAllColdChainRecord(string name, DateTime from, DateTime to, out int total);
        ColdChainRecordDto CreateColdChainRecord(ColdChainRecordDto dto);
    }

    /// <summary>Cold-chain readings: name is the monitoring point (all points when empty); from/to bound
    /// the reading time.</summary>
    public class ColdChainRecordService : ServiceBase, IColdChainRecordService
    {
        public ColdChainRecordService(Guid userId) : base(userId) { }

        /// <summary>
        /// Both bounds are inclusive. Only a null or empty name means all points, so a name of
        /// spaces matches only readings stored under that exact name.
        /// </summary>
        private static IQueryable<ColdChainRecord> Query(PowerContext db, string name, DateTime from, DateTime to)
        {
            var query = db.ColdChainRecords.Where(r => r.RecordTime >= from && r.RecordTime <= to);
            return string.IsNullOrEmpty(name) ? query : query.Where(r => r.Name == name);
        }

        /// <summary>
        /// Field-by-field mapping shared by all three methods; a field added to the entity reaches
        /// callers only if it is added here too.
        /// </summary>
        private static ColdChainRecordDto ToDto(ColdChainRecord r) => new ColdChainRecordDto
        {
            Id = r.Id, Name = r.Name, RecordTime = r.RecordTime, Temperature = r.Temperature, TemperatureSetting = r.TemperatureSetting,
            Humidity = r.Humidity, Remark = r.Remark, Create = r.Create, CreatorId = r.CreatorId
        };

        /// <summary>One page (offset is the page number, from 0) of the readings, newest first.</summary>
        public IList<ColdChainRecordDto> GetAllColdChainRecordList(string name, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var query = Query(db, name, from, to);
                // total counts every reading in range before paging.
                total = query.Count();
                // offset 3 with limit 50 skips 150 readings; ToList runs the SQL before ToDto maps
                // in memory.
                return query.OrderByDescending(r => r.RecordTime).Skip(offset * limit).Take(limit).ToList().Select(ToDto).ToList();
            }
        }

        /// <summary>Every reading, in time order.</summary>
        public IList<ColdChainRecordDto> GetAllColdChainRecord(string name, DateTime from, DateTime to, out int total)
        {
            using (var db = NewContext())
            {
                // Not paged, so the whole range is loaded at once; total is just the list length.
                var list = Query(db, name, from, to).OrderBy(r => r.RecordTime).ToList().Select(ToDto).ToList();
                total = list.Count;
                return list;
            }
        }

        public ColdChainRecordDto CreateColdChainRecord(ColdChainRecordDto dto)
        {
            using (var db = NewContext())
            {
                // Create and CreatorId come from the server clock and the service's UserId, not
                // from the DTO, and Id is always new.
                var r = db.ColdChainRecords.Add(new ColdChainRecord
                {
                    Id = Guid.NewGuid(), Name = dto.Name, RecordTime = dto.RecordTime, Temperature = dto.Temperature,
                    TemperatureSetting = dto.TemperatureSetting, Humidity = dto.Humidity, Remark = dto.Remark,
                    Create = DateTime.Now, CreatorId = UserId
                });
                db.SaveChanges();
                // Mapping the saved entity hands the stored values, including the new Id, back to
                // the caller.
                return ToDto(r);
            }
        }
    }
}
