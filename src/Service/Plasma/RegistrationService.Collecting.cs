using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRegistrationService
    {
        IList<RegistrationDTO> GetAllCollectingRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, bool useWristStrap, string supplySn);
    }

    public partial class RegistrationService
    {
        /// <summary>One page of the registrations from..to (not cancelled) of the matching archives whose donor gave his
        /// blood sample, the ones waiting for the pre-collection validation (采前核查) and those validated, first come first.
        /// useWristStrap only changes what the page shows.</summary>
        public IList<RegistrationDTO> GetAllCollectingRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, bool useWristStrap, string supplySn)
        {
            using (var db = NewContext())
            {
                var q = from r in db.Registrations
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on r.ArchiveId equals a.Id
                        where !r.IsCanceled && r.BloodSampleId != null && r.DateCollected >= @from && r.DateCollected <= to
                        select new { r, a, a.PersonalInfo };
                if (!string.IsNullOrWhiteSpace(supplySn)) { var sn = supplySn.Trim(); q = q.Where(e => e.r.SupplyNum == sn); }
                total = q.Count();
                return q.OrderBy(e => e.r.DateCollected).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(e.r, e.a)).ToList();
            }
        }
    }
}
