/*
 * Keeps the per-bag rows of an unqualified donor's handling, linked to the handling by
 * UnqualifiedArchiveId and to a bag by PlasmaId. Reads join Plasmas to add the bag's supply number
 * and collection date, which the row does not carry. Each call opens and disposes its own context.
 * When the row is missing, UpdatePlasmaHandle falls back to CreatePlasmaHandle, which opens a
 * second context. Deletion removes all rows of one handling at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Biological;

namespace CALNELIA.Service.Plasma
{
    public interface IUnqualifiedPlasmaHandleResponseService
    {
        IList<UnqualifiedPlasmaHandleResponseDto> GetPlasmaHandleList(Guid unqualifiedArchiveId);
        UnqualifiedPlasmaHandleResponseDto GetPlasmaHandleBySupplysn(string supplySn, string handleId);
        bool CreatePlasmaHandle(UnqualifiedPlasmaHandleResponseDto dto);
        bool UpdatePlasmaHandle(UnqualifiedPlasmaHandleResponseDto dto);
        bool DeletePlasmaHandle(Guid unqualifiedArchiveId);
    }

    /// <summary>The bags of an unqualified donor's handling, each with the reason it is unqualified.</summary>
    public class UnqualifiedPlasmaHandleResponseService : ServiceBase, IUnqualifiedPlasmaHandleResponseService
    {
        public UnqualifiedPlasmaHandleResponseService(Guid userId) : base(userId) { }

        /// <summary>The handling's bags with their supply numbers and collection dates, oldest first.</summary>
        public IList<UnqualifiedPlasmaHandleResponseDto> GetPlasmaHandleList(Guid unqualifiedArchiveId)
        {
            // The inner join drops rows whose plasma no longer exists. Sorting happens in the
            // database, and the rows are loaded before the in-memory copy.
            using (var db = NewContext())
                return (from e in db.UnqualifiedPlasmaHandleResponses
                        join p in db.Plasmas on e.PlasmaId equals p.Id
                        where e.UnqualifiedArchiveId == unqualifiedArchiveId
                        orderby p.DateCollected
                        select new { e, p.SupplySn, p.DateCollected }).ToList()
                    .Select(x =>
                    {
                        var dto = x.e.CopyTo(new UnqualifiedPlasmaHandleResponseDto());
                        dto.SupplySn = x.SupplySn;
                        dto.DateCollected = x.DateCollected;
                        return dto;
                    }).ToList();
        }

        /// <summary>The row of the bag of the supply number in a handling other than handleId (any when it is empty): the
        /// bag is handled already; null when there is none.</summary>
        public UnqualifiedPlasmaHandleResponseDto GetPlasmaHandleBySupplysn(string supplySn, string handleId)
        {
            // A null, empty or malformed handleId leaves handle as Guid.Empty, so the filter
            // excludes no real handling and any row for the bag matches.
            Guid.TryParse(handleId, out var handle);
            using (var db = NewContext())
                return (from e in db.UnqualifiedPlasmaHandleResponses
                        join p in db.Plasmas on e.PlasmaId equals p.Id
                        where p.SupplySn == supplySn && e.UnqualifiedArchiveId != handle
                        select e).FirstOrDefault().CopyTo(new UnqualifiedPlasmaHandleResponseDto());
        }

        public bool CreatePlasmaHandle(UnqualifiedPlasmaHandleResponseDto dto)
        {
            using (var db = NewContext())
            {
                var e = dto.CopyTo(new UnqualifiedPlasmaHandleResponse());
                // An id supplied by the caller is kept, and only an empty one is replaced with a
                // new Guid.
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                db.UnqualifiedPlasmaHandleResponses.Add(e);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the row (adds it when it is not there).</summary>
        public bool UpdatePlasmaHandle(UnqualifiedPlasmaHandleResponseDto dto)
        {
            using (var db = NewContext())
            {
                var e = db.UnqualifiedPlasmaHandleResponses.FirstOrDefault(x => x.Id == dto.Id);
                // A missing row is inserted instead, and the insert's result is returned.
                if (e == null) return CreatePlasmaHandle(dto);
                // Every property except Id is copied from the dto, including UnqualifiedArchiveId
                // and PlasmaId.
                dto.CopyTo(e, nameof(e.Id));
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Removes the handling's bags.</summary>
        public bool DeletePlasmaHandle(Guid unqualifiedArchiveId)
        {
            using (var db = NewContext())
            {
                // This returns true even when no row belonged to the handling.
                db.UnqualifiedPlasmaHandleResponses.RemoveRange(db.UnqualifiedPlasmaHandleResponses.Where(e => e.UnqualifiedArchiveId == unqualifiedArchiveId));
                db.SaveChanges();
                return true;
            }
        }
    }
}
