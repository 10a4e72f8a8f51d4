/*
 * Reads and adds the face photos kept for each archive, always filtered by FaceRecordTypeEnum
 * type. Lists come back newest Created first. Each read maps its entities through ToDto, a
 * property copy into RecentPhotoDTO, and creation returns the saved entity mapped the same way.
 * Each method uses its own short-lived context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public interface IRecentPhotoService
    {
        /// <summary>
        /// total is passed by ref and overwritten with the filtered count before paging; offset
        /// counts pages of limit rows.
        /// </summary>
        IList<RecentPhotoDTO> GetAllRecentPhoto(string crteria, DateTime from, DateTime to, int offset, int limit, ref int total, Guid archiveId, FaceRecordTypeEnum type);
        IList<RecentPhotoDTO> GetRecentPhotoList(DateTime? from, Guid archiveId, FaceRecordTypeEnum type);
        RecentPhotoDTO GetLastPhoto(RecentPhotoDTO dto);
        RecentPhotoDTO CreateRecentPhoto(RecentPhotoDTO dto);
    }

    public class RecentPhotoService : ServiceBase, IRecentPhotoService
    {
        public RecentPhotoService(Guid userId) : base(userId) { }

        private static RecentPhotoDTO ToDto(RecentPhoto e) => PropertyCopy.To(e, new RecentPhotoDTO());

        /// <summary>One page of the photos of the type taken from..to, newest first: of the archive when given,
        /// of the archives matching the criteria when given.</summary>
        public IList<RecentPhotoDTO> GetAllRecentPhoto(string crteria, DateTime from, DateTime to, int offset, int limit, ref int total, Guid archiveId, FaceRecordTypeEnum type)
        {
            using (var db = NewContext())
            {
                var q = db.RecentPhotos.Where(p => p.Type == type && p.Created >= from && p.Created <= to);
                // Guid.Empty means no archive filter, so photos of every archive are kept.
                if (archiveId != Guid.Empty) q = q.Where(p => p.ArchiveId == archiveId);
                if (!string.IsNullOrWhiteSpace(crteria))
                    q = from p in q join a in ArchiveService.Search(db, crteria, null, null) on p.ArchiveId equals a.Id select p;
                total = q.Count();
                // The from..to range is inclusive at both ends. For example, offset 1 and limit 10
                // skip 10 rows and return the 11th to 20th newest.
                return q.OrderByDescending(p => p.Created).Skip(offset * limit).Take(limit).ToList().Select(ToDto).ToList();
            }
        }

        /// <summary>The archive's photos of the type (taken since from, when given), newest first.</summary>
        public IList<RecentPhotoDTO> GetRecentPhotoList(DateTime? from, Guid archiveId, FaceRecordTypeEnum type)
        {
            using (var db = NewContext())
                return db.RecentPhotos.Where(p => p.ArchiveId == archiveId && p.Type == type && (from == null || p.Created >= from))
                    .OrderByDescending(p => p.Created).ToList().Select(ToDto).ToList();
        }

        /// <summary>The archive's latest photo of the dto's type, null when none.</summary>
        public RecentPhotoDTO GetLastPhoto(RecentPhotoDTO dto)
        {
            using (var db = NewContext())
            {
                // Only the dto's ArchiveId and Type are read.
                var photo = db.RecentPhotos.Where(p => p.ArchiveId == dto.ArchiveId && p.Type == dto.Type).OrderByDescending(p => p.Created).FirstOrDefault();
                return photo == null ? null : ToDto(photo);
            }
        }

        public RecentPhotoDTO CreateRecentPhoto(RecentPhotoDTO dto)
        {
            using (var db = NewContext())
            {
                var photo = PropertyCopy.To(dto, new RecentPhoto());
                photo.Id = Guid.NewGuid();
                // An unset Created gets the local current time, so the photo falls inside the date
                // filters above.
                if (photo.Created == default(DateTime)) photo.Created = DateTime.Now;
                db.RecentPhotos.Add(photo);
                db.SaveChanges();
                // The returned dto carries the generated Id and the Created value actually stored.
                return ToDto(photo);
            }
        }
    }
}
