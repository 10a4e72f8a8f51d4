/*
 * Reads and writes device records for a user-bound service, with no state kept between calls
 * because each method opens and disposes its own context through NewContext. Query builds the type
 * and code-or-name filter that both list methods start from. List and detail methods run their
 * query with ToList before copying to DTOs, so the copying happens in memory. Creation fills the
 * server-owned fields itself: id, hand-out state, timestamps and creator. Updates keep hand-out
 * and creation fields out of the copy from the DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Devices;

namespace CALNELIA.Service.Material.Devices
{
    public interface IDeviceInfoService
    {
        IList<DeviceInfoDTO> GetAllDeviceInfo(DateTime from, DateTime to, int offset, int limit, out int total, string type, string crteria);
        IList<DeviceInfoDTO> GetDeviceInfoList(bool isAccepted, string type);
        DeviceInfoDTO GetDeviceInfo(Guid id);
        DeviceInfoDTO CreateDeviceInfo(DeviceInfoDTO dto);
        DeviceInfoDTO UpdateDeviceInfo(DeviceInfoDTO dto);
    }

    /// <summary>
    /// Holds only the user id passed to the base, which is recorded as creator or updater on
    /// writes.
    /// </summary>
    public class DeviceInfoService : ServiceBase, IDeviceInfoService
    {
        public DeviceInfoService(Guid userId) : base(userId) { }

        /// <summary>The devices of a type (every type when empty) whose code or name holds crteria.</summary>
        internal static IQueryable<DeviceInfo> Query(PowerContext db, string type, string crteria)
        {
            var query = db.DeviceInfos.AsQueryable();
            if (!string.IsNullOrEmpty(type)) query = query.Where(d => d.Type == type);
            // Contains becomes a substring match, and either field may match, so a fragment of a
            // code or of a name both find the device.
            if (!string.IsNullOrEmpty(crteria)) query = query.Where(d => d.Code.Contains(crteria) || d.Name.Contains(crteria));
            return query;
        }

        /// <summary>One page (offset is the page number, from 0) of the devices created from..to, by code.</summary>
        public IList<DeviceInfoDTO> GetAllDeviceInfo(DateTime from, DateTime to, int offset, int limit, out int total, string type, string crteria)
        {
            using (var db = NewContext())
            {
                // Both ends of the creation range are inclusive, so `to` must carry its time of
                // day; a bare midnight date leaves out devices created later that day.
                var query = Query(db, type, crteria).Where(d => d.Created >= from && d.Created <= to);
                // total counts every filtered row before paging, so the caller can size its pager.
                total = query.Count();
                // Ordering by code before Skip keeps the pages stable; offset is a page index, so
                // offset 2 with limit 20 skips 40 rows and returns rows 41 to 60.
                return query.OrderBy(d => d.Code).Skip(offset * limit).Take(limit).ToList().Select(d => d.CopyTo(new DeviceInfoDTO())).ToList();
            }
        }

        /// <summary>The devices that are (isAccepted) or are not yet handed out, of a type (every type when empty).</summary>
        public IList<DeviceInfoDTO> GetDeviceInfoList(bool isAccepted, string type)
        {
            // A null crteria leaves only the type filter, which the accepted flag then narrows.
            using (var db = NewContext())
                return Query(db, type, null).Where(d => d.IsAccepted == isAccepted).OrderBy(d => d.Code).ToList()
                    .Select(d => d.CopyTo(new DeviceInfoDTO())).ToList();
        }

        /// <summary>The device with its inspections and its hand-out.</summary>
        public DeviceInfoDTO GetDeviceInfo(Guid id)
        {
            using (var db = NewContext())
            {
                // Single throws when no device has the id.
                var dto = db.DeviceInfos.Single(d => d.Id == id).CopyTo(new DeviceInfoDTO());
                // Inspections come newest first by check date.
                dto.DeviceChecks = db.DeviceChecks.Where(c => c.DeviceInfoId == id).OrderByDescending(c => c.CheckDate).ToList()
                    .Select(c => c.CopyTo(new DeviceCheckDTO())).ToList();
                // Of all the hand-outs that list this device, only the one with the latest accept
                // date is kept.
                dto.DeviceAccept = (from i in db.DeviceAcceptItems
                                    join a in db.DeviceAccepts on i.DeviceAcceptId equals a.Id
                                    where i.DeviceInfoId == id
                                    orderby a.AcceptDate descending
                                    select a).FirstOrDefault().CopyTo(new DeviceAcceptDTO());
                return dto;
            }
        }

        public DeviceInfoDTO CreateDeviceInfo(DeviceInfoDTO dto)
        {
            using (var db = NewContext())
            {
                var d = dto.CopyTo(new DeviceInfo());
                d.Id = Guid.NewGuid();
                // A new device always starts as not handed out, whatever the DTO carries.
                d.IsAccepted = false;
                d.AcceptDate = null;
                // Created and Updated share one instant, so a record that was never edited shows
                // equal times.
                d.Created = d.Updated = DateTime.Now;
                d.CreatorId = UserId;
                db.DeviceInfos.Add(d);
                db.SaveChanges();
                // The DTO is copied from the saved entity, so it carries the generated Id.
                return d.CopyTo(new DeviceInfoDTO());
            }
        }

        /// <summary>Saves the device's own fields; its hand-out and creation stay as they are.</summary>
        public DeviceInfoDTO UpdateDeviceInfo(DeviceInfoDTO dto)
        {
            using (var db = NewContext())
            {
                var d = db.DeviceInfos.Single(e => e.Id == dto.Id);
                // The listed names are kept out of the copy, so hand-out state and creation data
                // sent in the DTO do not overwrite the stored values.
                dto.CopyTo(d, nameof(DeviceInfo.IsAccepted), nameof(DeviceInfo.AcceptDate), nameof(DeviceInfo.Created), nameof(DeviceInfo.CreatorId));
                d.Updated = DateTime.Now;
                // The updater is the service's user, not anything taken from the DTO.
                d.UpdatorId = UserId;
                db.SaveChanges();
                return d.CopyTo(new DeviceInfoDTO());
            }
        }
    }}
