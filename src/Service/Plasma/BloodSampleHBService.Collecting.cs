/*
 * Finds the most recent HB check across all registrations of one archive, joining checks to
 * registrations to reach the archive and taking the newest by collection date.
 */
using System;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IBloodSampleHBService
    {
        BloodSampleHBDTO GetLastBloodSampleHBByArchiveId(Guid archiveId);
    }

    public partial class BloodSampleHBService
    {
        /// <summary>The archive's latest check; EntityNotExistException when there is none.</summary>
        public BloodSampleHBDTO GetLastBloodSampleHBByArchiveId(Guid archiveId)
        {
            // The cast matches the join key to the nullable RegistrationId, so checks without a
            // registration never join. The throw is reached when no check matches.
            using (var db = NewContext())
                return (from h in db.BloodSampleHBs
                        join r in db.Registrations on h.RegistrationId equals (Guid?)r.Id
                        where r.ArchiveId == archiveId
                        orderby h.DateCollected descending
                        select h).FirstOrDefault().CopyTo(new BloodSampleHBDTO()) ?? throw new EntityNotExistException("HBBloodSample " + archiveId);
        }
    }
}
