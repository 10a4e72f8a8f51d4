/*
 * Lists, creates and reads device inspections. Every read goes through one joined query that pairs
 * each check with a device passing DeviceInfoService.Query's type and criteria filter. The loaded
 * rows are then mapped to DTOs that carry their device. The paged list and the full list share the
 * date filter and the ordering and differ only in Skip and Take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Devices;

namespace CALNELIA.Service.Material.Devices
{
    public interface IDeviceCheckService
    {
        IList<DeviceCheckDTO> GetAllDeviceCheckList(DateTime from, DateTime to, int offset, int limit, out int total, string type, string crteria);
        IList<DeviceCheckDTO> GetAllDeviceCheck(DateTime from, DateTime to, out int total, string type, string crteria);
        DeviceCheckDTO CreateDeviceCheck(DeviceCheckDTO dto);
        DeviceCheckDTO GetDeviceCheck(Guid id);
    }

    /// <summary>Inspections (点检) of devices. The lists hold the inspections dated from..to of the devices of a
    /// type (every type when empty) whose code or name holds crteria, newest first, each with its device.</summary>
    public class DeviceCheckService : ServiceBase, IDeviceCheckService
    {
        public DeviceCheckService(Guid userId) : base(userId) { }

        /// <summary>
        /// Pairs a check with its device so one query can project both.
        /// </summary>
        private class Row
        {
            public DeviceCheck Check { get; set; }
            public DeviceInfo Device { get; set; }
        }

        /// <summary>
        /// Because this is an inner join, checks whose device the filter drops are left out.
        /// </summary>
        private static IQueryable<Row> Query(PowerContext db, string type, string crteria) =>
            from c in db.DeviceChecks
            join d in DeviceInfoService.Query(db, type, crteria) on c.DeviceInfoId equals d.Id
            select new Row { Check = c, Device = d };

        /// <summary>
        /// Both dates are inclusive, and checks with equal CheckDate values are ordered by Created,
        /// newest first, so the pages keep a fixed order.
        /// </summary>
        private static IOrderedQueryable<Row> Query(PowerContext db, DateTime from, DateTime to, string type, string crteria) =>
            Query(db, type, crteria).Where(r => r.Check.CheckDate >= from && r.Check.CheckDate <= to)
                .OrderByDescending(r => r.Check.CheckDate).ThenByDescending(r => r.Check.Created);

        /// <summary>
        /// Takes loaded rows; callers call ToList first so CopyTo runs in memory.
        /// </summary>
        private static List<DeviceCheckDTO> ToDtos(IEnumerable<Row> rows) =>
            rows.Select(r =>
            {
                var dto = r.Check.CopyTo(new DeviceCheckDTO());
                dto.DeviceInfo = r.Device.CopyTo(new DeviceInfoDTO());
                return dto;
            }).ToList();

        /// <summary>One page (offset is the page number, from 0).</summary>
        public IList<DeviceCheckDTO> GetAllDeviceCheckList(DateTime from, DateTime to, int offset, int limit, out int total, string type, string crteria)
        {
            using (var db = NewContext())
            {
                var query = Query(db, from, to, type, crteria);
                // Total counts all matching checks. Skip is the page number times the page size;
                // for example, offset 1 with limit 50 skips 50 rows.
                total = query.Count();
                return ToDtos(query.Skip(offset * limit).Take(limit).ToList());
            }
        }

        public IList<DeviceCheckDTO> GetAllDeviceCheck(DateTime from, DateTime to, out int total, string type, string crteria)
        {
            using (var db = NewContext())
            {
                // Total is simply the length of the full list.
                var list = ToDtos(Query(db, from, to, type, crteria).ToList());
                total = list.Count;
                return list;
            }
        }

        public DeviceCheckDTO CreateDeviceCheck(DeviceCheckDTO dto)
        {
            using (var db = NewContext())
            {
                // Id, timestamps and creator are set after the copy, overriding whatever the DTO
                // held.
                var c = dto.CopyTo(new DeviceCheck());
                c.Id = Guid.NewGuid();
                c.Created = c.Updated = DateTime.Now;
                c.CreatorId = UserId;
                db.DeviceChecks.Add(c);
                db.SaveChanges();
                // The result is a copy of the saved entity, not the caller's DTO.
                return c.CopyTo(new DeviceCheckDTO());
            }
        }

        public DeviceCheckDTO GetDeviceCheck(Guid id)
        {
            // Single throws when no row matches, including when the join drops the check.
            using (var db = NewContext())
                return ToDtos(Query(db, null, null).Where(r => r.Check.Id == id).ToList()).Single();
        }
    }
}
