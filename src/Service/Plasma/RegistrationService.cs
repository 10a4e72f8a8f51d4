using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRegistrationService
    {
        RegistrationDTO GetTodayRegistration(Guid archiveId, bool check);
        IList<RegistrationDTO> GetRegistrationsWithBloodTestOrPhysicalExamResult(string plasmaCard, DateTime from, DateTime to);
    }

    public partial class RegistrationService : ServiceBase, IRegistrationService
    {
        public RegistrationService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest registration of today that is not cancelled. check: throw
        /// NoRegistrationException when there is none; otherwise return null.</summary>
        public RegistrationDTO GetTodayRegistration(Guid archiveId, bool check)
        {
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            using (var db = NewContext())
            {
                var r = db.Registrations.Where(e => e.ArchiveId == archiveId && !e.IsCanceled && e.DateCollected >= today && e.DateCollected < tomorrow)
                    .OrderByDescending(e => e.DateCollected).FirstOrDefault();
                if (r == null)
                {
                    if (check) throw new Utility.Exception.NoRegistrationException();
                    return null;
                }
                return ToDto(r, db.Archives.Include("PersonalInfo").First(a => a.Id == r.ArchiveId));
            }
        }

        /// <summary>The registrations from..to (not cancelled) of the archive with the plasma card that have
        /// a physical-exam or blood-test result, oldest first: the donor's collecting records.</summary>
        public IList<RegistrationDTO> GetRegistrationsWithBloodTestOrPhysicalExamResult(string plasmaCard, DateTime from, DateTime to)
        {
            using (var db = NewContext())
                return (from r in db.Registrations
                        join a in db.Archives on r.ArchiveId equals a.Id
                        where a.PlasmaCard == plasmaCard && !r.IsCanceled && r.DateCollected >= @from && r.DateCollected <= to
                              && (r.ExamResultId != null || r.BloodTestResultId != null)
                        orderby r.DateCollected
                        select r).ToList().Select(r => PropertyCopy.To(r, new RegistrationDTO())).ToList();
        }
    }
}
