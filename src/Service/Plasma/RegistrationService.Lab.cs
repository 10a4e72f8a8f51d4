/*
 * Finds the registration a blood sample belongs to, returned with its archive.
 */
using System;
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRegistrationService
    {
        RegistrationDTO GetRegistrationBySampleId(Guid sampleId);
    }

    public partial class RegistrationService
    {
        /// <summary>The registration the sample was taken at, with its archive; NoRegistrationException when there is none.</summary>
        public RegistrationDTO GetRegistrationBySampleId(Guid sampleId)
        {
            using (var db = NewContext())
            {
                // The sample's own RegistrationId is tried first. Only when that is null, or the
                // sample is missing, does the query fall back to a registration whose
                // BloodSampleId points at the sample.
                var id = db.BloodSamples.Where(s => s.Id == sampleId).Select(s => s.RegistrationId).FirstOrDefault()
                         ?? db.Registrations.Where(r => r.BloodSampleId == sampleId).Select(r => (Guid?)r.Id).FirstOrDefault();
                // GetRegistrationId loads the result in a context of its own.
                return id == null ? throw new NoRegistrationException(sampleId.ToString()) : GetRegistrationId(id.Value);
            }
        }
    }
}
