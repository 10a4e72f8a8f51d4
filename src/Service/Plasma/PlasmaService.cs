using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaService
    {
        PlasmaDTO GetLastAvaliablePlasma(Guid archiveId);
        PlasmaDTO GetLastPlasmasByArchiveId(Guid archiveId);
        int GetPlasmaDaySinceLastTimeForPayment(Guid archiveId);
        bool HasPlasmaRecordInDays(Guid archiveId, out int days);
        int GetPlasmaTimesByArchiveId(Guid archiveId);
        IList<PlasmaDTO> GetPlasmasByArchiveIdInTwelveMonth(Guid archiveId);
        IList<PlasmaDTO> GetPlasmasByArchiveIdAndYear(DateTime date, Guid archiveId);
    }

    /// <summary>The plasma collected from the donors; a deleted bag does not count.</summary>
    public partial class PlasmaService : ServiceBase, IPlasmaService
    {
        public PlasmaService(Guid userId) : base(userId) { }

        /// <summary>The archive's bags (not deleted) collected from..to, oldest first, with their registrations.</summary>
        private static IList<PlasmaDTO> Plasmas(PowerContext db, Guid archiveId, DateTime from, DateTime to) =>
            (from p in db.Plasmas
             join r in db.Registrations on p.RegistrationId equals r.Id
             where p.ArchiveId == archiveId && !p.Deleted && p.DateCollected >= @from && p.DateCollected < to
             orderby p.DateCollected
             select new { p, r }).ToList()
            .Select(e =>
            {
                var dto = e.p.CopyTo(new PlasmaDTO());
                dto.Registration = RegistrationService.ToDto(e.r);
                return dto;
            }).ToList();

        private PlasmaDTO Last(Guid archiveId)
        {
            using (var db = NewContext())
                return Plasmas(db, archiveId, DateTime.MinValue, DateTime.MaxValue).LastOrDefault();
        }

        /// <summary>The archive's last bag; PlasmaRecordNotFoundException when there is none.</summary>
        public PlasmaDTO GetLastAvaliablePlasma(Guid archiveId) =>
            Last(archiveId) ?? throw new PlasmaRecordNotFoundException(archiveId.ToString());

        /// <summary>The archive's last bag; null when there is none.</summary>
        public PlasmaDTO GetLastPlasmasByArchiveId(Guid archiveId) => Last(archiveId);

        /// <summary>Whole days since the last bag was collected; 0 when there is none.</summary>
        public int GetPlasmaDaySinceLastTimeForPayment(Guid archiveId)
        {
            var last = Last(archiveId);
            return last == null ? 0 : (DateTime.Today - last.DateCollected.Date).Days;
        }

        /// <summary>
        /// Whether the last bag was collected less than the least interval ago (the setting
        /// NearestTimeBetweenTwoPlasma, in days); days: the days still to wait.
        /// </summary>
        public bool HasPlasmaRecordInDays(Guid archiveId, out int days)
        {
            days = 0;
            var last = Last(archiveId);
            if (last == null) return false;
            var interval = ServiceManagerFactory.CreateSettingService(UserId).GetIntValue(SettingKeyEnum.NearestTimeBetweenTwoPlasma);
            days = interval - (DateTime.Today - last.DateCollected.Date).Days;
            return days > 0;
        }

        public int GetPlasmaTimesByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return db.Plasmas.Count(p => p.ArchiveId == archiveId && !p.Deleted);
        }

        /// <summary>The bags of the last twelve months, oldest first.</summary>
        public IList<PlasmaDTO> GetPlasmasByArchiveIdInTwelveMonth(Guid archiveId)
        {
            using (var db = NewContext())
                return Plasmas(db, archiveId, DateTime.Today.AddMonths(-12), DateTime.MaxValue);
        }

        /// <summary>The bags of the date's year, oldest first.</summary>
        public IList<PlasmaDTO> GetPlasmasByArchiveIdAndYear(DateTime date, Guid archiveId)
        {
            var year = new DateTime(date.Year, 1, 1);
            using (var db = NewContext())
                return Plasmas(db, archiveId, year, year.AddYears(1));
        }
    }
}
