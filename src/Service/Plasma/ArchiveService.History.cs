/*
 * Looks up archives by blood sample number and lists those whose fingerprint check waits for
 * review, both built on the Search and ToDto shared by ArchiveService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface IArchiveService
    {
        ArchiveDTO GetArchiveBySampleNum(string sampleNum);
        IList<ArchiveDTO> GetNeedFingerReviewArchives(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class ArchiveService
    {
        /// <summary>The archive of the latest sample of the number; ArchiveNotFoundException when none.</summary>
        public ArchiveDTO GetArchiveBySampleNum(string sampleNum)
        {
            using (var db = NewContext())
            {
                // When several samples carry the number, the one collected last decides the
                // archive; PersonalInfo is included because ToDto reads it.
                var archive = (from s in db.BloodSamples
                               join a in db.Archives.Include("PersonalInfo") on s.Archiveid equals a.Id
                               where s.SampleNum == sampleNum
                               orderby s.CollectDate descending
                               select a).FirstOrDefault();
                // ToDto with its default also returns the fingerprints.
                return ToDto(archive ?? throw new ArchiveNotFoundException(sampleNum));
            }
        }

        /// <summary>One page of the matching archives updated from..to whose fingerprints wait for review (指纹审核), newest first.</summary>
        public IList<ArchiveDTO> GetNeedFingerReviewArchives(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn, string station)
        {
            using (var db = NewContext())
            {
                // An archive qualifies only when review is flagged and its status is not PASS; the
                // Updated range is inclusive at both ends.
                var q = Search(db, crteria, cardSn, station)
                    .Where(a => a.FingerValidNeedApprove && a.FingerValidStatus != FingerValidEnum.PASS && a.Updated >= @from && a.Updated <= to);
                total = q.Count();
                // Newest update first, paged with offset as a page index, and without
                // fingerprints.
                return q.OrderByDescending(a => a.Updated).Skip(offset * limit).Take(limit).ToList().Select(a => ToDto(a, false)).ToList();
            }
        }
    }
}
