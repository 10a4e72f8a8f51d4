/*
 * Looks up a single HB check by the sample it was taken from or by its registration, for use where
 * only one of the two keys is at hand.
 */
using System;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IBloodSampleHBService
    {
        BloodSampleHBDTO GetSampleHBBySampleId(Guid sampleId);
        BloodSampleHBDTO GetSampleHBByRegistrationId(Guid registrationId);
    }

    public partial class BloodSampleHBService
    {
        /// <summary>The sample's check; EntityNotExistException when there is none.</summary>
        public BloodSampleHBDTO GetSampleHBBySampleId(Guid sampleId)
        {
            // If several checks share the sample, the newest by collection date is returned. When
            // none matches, the throw runs.
            using (var db = NewContext())
                return db.BloodSampleHBs.Where(h => h.SampleId == sampleId).OrderByDescending(h => h.DateCollected).FirstOrDefault()
                    .CopyTo(new BloodSampleHBDTO()) ?? throw new EntityNotExistException("HBBloodSample " + sampleId);
        }

        /// <summary>The registration's check; EntityNotExistException when there is none.</summary>
        public BloodSampleHBDTO GetSampleHBByRegistrationId(Guid registrationId)
        {
            // This uses the same ordering as the lookup by sample, so the newest check of the
            // registration wins.
            using (var db = NewContext())
                return db.BloodSampleHBs.Where(h => h.RegistrationId == registrationId).OrderByDescending(h => h.DateCollected).FirstOrDefault()
                    .CopyTo(new BloodSampleHBDTO()) ?? throw new EntityNotExistException("HBBloodSample " + registrationId);
        }
    }
}
