/*
 * Records device hand-outs and reads them back. Saving writes the header, its items and each
 * handed-out device's flag, date and status in one SaveChanges, and writes the new ids and
 * timestamps into the caller's DTO. Reading a hand-out pairs each item with its device through an
 * inner join, ordered by device code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Devices;

namespace CALNELIA.Service.Material.Devices
{
    public interface IDeviceAcceptService
    {
        IList<DeviceAcceptDTO> GetAllDeviceAccept(DateTime from, DateTime to, int offset, int limit, out int total);
        DeviceAcceptDTO SaveDeviceAccept(DeviceAcceptDTO accept);
        DeviceAcceptDTO GetAccept(Guid id);
    }

    /// <summary>Hand-outs (领用) of devices.</summary>
    public class DeviceAcceptService : ServiceBase, IDeviceAcceptService
    {
        public DeviceAcceptService(Guid userId) : base(userId) { }

        /// <summary>One page (offset is the page number, from 0) of the hand-outs of from..to, newest first.</summary>
        public IList<DeviceAcceptDTO> GetAllDeviceAccept(DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var query = db.DeviceAccepts.Where(a => a.AcceptDate >= from && a.AcceptDate <= to);
                // Total counts every hand-out in the range, both ends inclusive, before paging.
                total = query.Count();
                // Skip uses offset times limit: offset 2 with limit 20 skips 40 rows and returns
                // the 41st to the 60th.
                return query.OrderByDescending(a => a.AcceptDate).Skip(offset * limit).Take(limit).ToList()
                    .Select(a => a.CopyTo(new DeviceAcceptDTO())).ToList();
            }
        }

        /// <summary>Saves the hand-out and its items; each item's device is marked handed out, with the item's status.</summary>
        public DeviceAcceptDTO SaveDeviceAccept(DeviceAcceptDTO accept)
        {
            using (var db = NewContext())
            {
                // The caller's DTO gets the new Id, the timestamps and the creator, and it is the
                // object the method returns.
                accept.Id = Guid.NewGuid();
                accept.Created = accept.Updated = DateTime.Now;
                accept.CreatorId = UserId;
                db.DeviceAccepts.Add(accept.CopyTo(new DeviceAccept()));
                foreach (var item in accept.DeviceAcceptItems)
                {
                    item.Id = Guid.NewGuid();
                    item.DeviceAcceptId = accept.Id;
                    // Items share the header's timestamp, and the item's id is set on the DTO item
                    // too.
                    db.DeviceAcceptItems.Add(new DeviceAcceptItem
                    {
                        Id = item.Id, DeviceAcceptId = accept.Id, DeviceInfoId = item.DeviceInfoId, Status = item.Status,
                        Created = accept.Created, Updated = accept.Created
                    });
                    // Single throws for an unknown device id, and because SaveChanges has not run
                    // yet, nothing is stored.
                    var device = db.DeviceInfos.Single(d => d.Id == item.DeviceInfoId);
                    device.IsAccepted = true;
                    device.AcceptDate = accept.AcceptDate;
                    // A null item status leaves the device's status as it was.
                    if (item.Status.HasValue) device.Status = item.Status.Value;
                    device.Updated = accept.Created;
                    device.UpdatorId = UserId;
                }
                db.SaveChanges();
                return accept;
            }
        }

        /// <summary>The hand-out with its items and their devices.</summary>
        public DeviceAcceptDTO GetAccept(Guid id)
        {
            using (var db = NewContext())
            {
                // Single throws when no hand-out has the id.
                var dto = db.DeviceAccepts.Single(a => a.Id == id).CopyTo(new DeviceAcceptDTO());
                // Because this is an inner join, an item whose device row is missing is left out.
                // The rows are loaded first, and CopyTo then runs in memory.
                dto.DeviceAcceptItems = (from i in db.DeviceAcceptItems
                                         join d in db.DeviceInfos on i.DeviceInfoId equals d.Id
                                         where i.DeviceAcceptId == id
                                         orderby d.Code
                                         select new { i, d }).ToList()
                    .Select(x => { var item = x.i.CopyTo(new DeviceAcceptItemDTO()); item.DeviceInfo = x.d.CopyTo(new DeviceInfoDTO()); return item; })
                    .ToList();
                return dto;
            }
        }
    }
}
