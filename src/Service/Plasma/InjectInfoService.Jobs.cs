/*
 * Feeds a job with vaccinations still to be processed. GetInjectInfosNotHandled lists rows whose
 * HandleFlag is false, oldest InjectDate first, and HandleInject sets that flag on one row so
 * later listings skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service.Interface;

namespace CALNELIA.Service.Plasma
{
    public partial interface IInjectInfoService
    {
        IList<InjectInfoDTO> GetInjectInfosNotHandled();
        bool HandleInject(Guid id);
    }

    public partial class InjectInfoService
    {
        /// <summary>The vaccinations PlasmaStatusSyncJob has not taken yet, oldest first.</summary>
        public IList<InjectInfoDTO> GetInjectInfosNotHandled()
        {
            using (var db = NewContext())
            {
                // Vaccines are loaded once and looked up per row by VaccineId, rather than queried
                // per row.
                var vaccines = VaccineService.All(db);
                return db.InjectInfos.Where(i => !i.HandleFlag).OrderBy(i => i.InjectDate).ToList().Select(i => ToDto(i, vaccines)).ToList();
            }
        }

        /// <summary>Marks the vaccination taken; false when it was already.</summary>
        public bool HandleInject(Guid id)
        {
            using (var db = NewContext())
            {
                // Matching only unhandled rows makes a repeat call, or an unknown id, return false
                // without saving.
                var inject = db.InjectInfos.FirstOrDefault(i => i.Id == id && !i.HandleFlag);
                if (inject == null) return false;
                inject.HandleFlag = true;
                return db.SaveChanges() > 0;
            }
        }
    }
}
