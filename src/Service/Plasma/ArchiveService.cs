using System;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public interface IArchiveService
    {
        ResidenceDTO GetResidence(Guid archiveId);
    }

    public class ArchiveService : ServiceBase, IArchiveService
    {
        public ArchiveService(Guid userId) : base(userId) { }

        /// <summary>The archive's current residence permit: the available one that expires last
        /// (null when the archive has none).</summary>
        public ResidenceDTO GetResidence(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var r = db.Residences.Where(e => e.ArchiveId == archiveId && e.StatusEnum == AvailableOrNotEnum.Available)
                    .OrderByDescending(e => e.ExpiredDate).ThenByDescending(e => e.Created).FirstOrDefault();
                if (r == null) return null;
                return new ResidenceDTO
                {
                    Id = r.Id, ArchiveId = r.ArchiveId, ResidencePermitNum = r.ResidencePermitNum, Address = r.Address,
                    City = r.City, County = r.County, Township = r.Township, Village = r.Village,
                    ResidencePhoto = r.ResidencePhoto, ExpiredDate = r.ExpiredDate, ResidenceFront = r.ResidenceFront,
                    ResidenceBack = r.ResidenceBack, AuthorityOrg = r.AuthorityOrg, Created = r.Created,
                    DateCollected = r.DateCollected, Creator = r.Creator, CreatedOrgId = r.CreatedOrgId,
                    CreatedOrg = r.CreatedOrg, StatusEnum = r.StatusEnum, Updated = r.Updated
                };
            }
        }
    }

    public interface IRegistrationService
    {
        RegistrationDTO GetTodayRegistration(Guid archiveId, bool check);
    }

    public class RegistrationService : ServiceBase, IRegistrationService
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
                return new RegistrationDTO { Id = r.Id, ArchiveId = r.ArchiveId, SupplyNum = r.SupplyNum, DateCollected = r.DateCollected };
            }
        }
    }
}
