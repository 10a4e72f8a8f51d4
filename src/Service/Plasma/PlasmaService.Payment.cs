using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PlasmaStorage;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaService
    {
        IList<PlasmaDTO> GetPlasmasByArchiveId(DateTime from, DateTime to, Guid archiveId);
        LastTwoPlasmaRecordDTO GetLastTwoPlasmasBySupplyNum(string supplyNum);
        IList<PlasmaDTO> GetTodayNoPayPlasmaList();
        IList<PlasmaDTO> GetPlasmas(string crteria, int count);
    }

    public partial class PlasmaService
    {
        /// <summary>The archive's bags collected from..to (both included), oldest first, with their registrations.</summary>
        public IList<PlasmaDTO> GetPlasmasByArchiveId(DateTime from, DateTime to, Guid archiveId)
        {
            using (var db = NewContext())
                return Plasmas(db, archiveId, from, DateTime.MaxValue).Where(p => p.DateCollected <= to).ToList();
        }

        /// <summary>The supply number's bag (NotFoundException when there is none) and the donor's bag collected before it.</summary>
        public LastTwoPlasmaRecordDTO GetLastTwoPlasmasBySupplyNum(string supplyNum)
        {
            var current = GetPlasma(supplyNum);
            using (var db = NewContext())
                return new LastTwoPlasmaRecordDTO
                {
                    CurrentPlasma = current,
                    LastPlasma = Plasmas(db, current.ArchiveId, DateTime.MinValue, current.DateCollected).LastOrDefault()
                };
        }

        /// <summary>The bags collected today that are not paid yet, with their registrations and archives.</summary>
        public IList<PlasmaDTO> GetTodayNoPayPlasmaList()
        {
            var today = DateTime.Today;
            using (var db = NewContext())
                return (from p in db.Plasmas
                        join r in db.Registrations on p.RegistrationId equals r.Id
                        join a in db.Archives on p.ArchiveId equals a.Id
                        where !p.Deleted && !p.IsPaid && p.DateCollected >= today
                        orderby p.DateCollected
                        select new { p, r, a, a.PersonalInfo }).ToList().Select(e =>
                        {
                            var dto = e.p.CopyTo(new PlasmaDTO());
                            dto.Registration = RegistrationService.ToDto(e.r, e.a);
                            return dto;
                        }).ToList();
        }

        /// <summary>The last count bags, newest first, of the donor of the supply number (or else of the archive the criteria finds; none without criteria).</summary>
        public IList<PlasmaDTO> GetPlasmas(string crteria, int count)
        {
            using (var db = NewContext())
            {
                var archiveId = string.IsNullOrWhiteSpace(crteria) ? null
                    : db.Registrations.Where(r => r.SupplyNum == crteria).Select(r => (Guid?)r.ArchiveId).FirstOrDefault()
                      ?? ArchiveService.Search(db, crteria, null, null).Select(a => (Guid?)a.Id).FirstOrDefault();
                if (archiveId == null) return new List<PlasmaDTO>();
                return Plasmas(db, archiveId.Value, DateTime.MinValue, DateTime.MaxValue).Reverse().Take(count).ToList();
            }
        }
    }
}
