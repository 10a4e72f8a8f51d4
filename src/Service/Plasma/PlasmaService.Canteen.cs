/*
 * Finds the bag collected today for one registration. It uses the half-open span from today's
 * midnight to tomorrow's, so a bag stamped exactly at tomorrow's midnight belongs to the next day.
 * When several bags match, the latest collected one is taken.
 */
using System;
using System.Linq;
using CALNELIA.DTO.Plasma.PlasmaStorage;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaService
    {
        PlasmaDTO GetTodayPlasmasByRegistrationId(Guid registrationId);
    }

    public partial class PlasmaService
    {
        /// <summary>The bag (not deleted) collected today under the registration; null when none.</summary>
        public PlasmaDTO GetTodayPlasmasByRegistrationId(Guid registrationId)
        {
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            using (var db = NewContext())
                return db.Plasmas.Where(p => p.RegistrationId == registrationId && !p.Deleted && p.DateCollected >= today && p.DateCollected < tomorrow)
                    .OrderByDescending(p => p.DateCollected).FirstOrDefault().CopyTo(new PlasmaDTO());
        }
    }
}
