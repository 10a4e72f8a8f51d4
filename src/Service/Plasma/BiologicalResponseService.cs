/*
 * Pages through recorded biological responses in a date window, optionally of one type, and joins
 * each to its archive so the result carries the archive DTO and the donor's ID number. Filtering,
 * counting and paging run in the query, and only the loaded page is mapped in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.Biological;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public interface IBiologicalResponseService
    {
        IList<BiologicalResponseDTO> GetBiologicalResponseDtos(DateTime from, DateTime to, int offset, int limit, out int total, BiologicalResponseEnum? responseType);
    }

    /// <summary>The donors' biological responses (生物反应), recorded through ArchiveService.CreateRejectReasonByBiologicalResponse.</summary>
    public class BiologicalResponseService : ServiceBase, IBiologicalResponseService
    {
        public BiologicalResponseService(Guid userId) : base(userId) { }

        /// <summary>One page of the responses from..to (by response date), of the type when given, newest first, with their archives.</summary>
        public IList<BiologicalResponseDTO> GetBiologicalResponseDtos(DateTime from, DateTime to, int offset, int limit, out int total, BiologicalResponseEnum? responseType)
        {
            using (var db = NewContext())
            {
                // This is an inner join, so a response whose ArchiveId matches no archive is left
                // out. Both date bounds are inclusive, so a to of midnight drops later responses
                // of that day.
                var q = from b in db.BiologicalResponses
                        join a in db.Archives on b.ArchiveId equals a.Id
                        where b.ResponseDate >= @from && b.ResponseDate <= to
                        select new { b, a, a.PersonalInfo };
                if (responseType.HasValue) { var type = responseType.Value; q = q.Where(e => e.b.ResponseType == type); }
                total = q.Count();
                // Total is counted before paging. Offset is a page index: offset 2 with limit 20
                // skips 40 rows and returns rows 41 to 60.
                return q.OrderByDescending(e => e.b.ResponseDate).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.b.CopyTo(new BiologicalResponseDTO());
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    dto.IdNum = e.PersonalInfo.IDNum;
                    return dto;
                }).ToList();
            }
        }
    }
}
