/*
 * Reads vaccines as VaccineDTO copies: one by id, throwing NotFoundException with the id when none
 * matches, and all of them keyed by id for callers that pass their own PowerContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public partial interface IVaccineService
    {
        VaccineDTO GetVaccineById(Guid id);
    }

    public partial class VaccineService
    {
        /// <summary>NotFoundException when there is no such vaccine.</summary>
        public VaccineDTO GetVaccineById(Guid id)
        {
            // The id filter runs in the database, and at most one row is loaded.
            using (var db = NewContext())
                return db.Vaccines.FirstOrDefault(v => v.Id == id).CopyTo(new VaccineDTO()) ?? throw new NotFoundException(id.ToString());
        }

        /// <summary>Every vaccine by its id.</summary>
        internal static Dictionary<Guid, VaccineDTO> All(PowerContext db) =>
            db.Vaccines.ToList().ToDictionary(v => v.Id, v => v.CopyTo(new VaccineDTO()));
    }
}
