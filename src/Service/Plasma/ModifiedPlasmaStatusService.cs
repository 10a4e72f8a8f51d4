/*
 * Reads the recorded plasma-status changes and returns each one with its registration and that
 * registration's donor archive, personal info included. The archive lookup only finds the id of
 * the newest change by Created and hands it to the by-id read. Both reads throw NotFoundException
 * carrying the searched id when nothing matches.
 */
using System;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IModifiedPlasmaStatusService
    {
        ModifiedPlasmaStatusDTO GetLastModifiedPlasmaStatusByArchiveId(Guid archiveId);
        ModifiedPlasmaStatusDTO GetModifiedPlasmaStatus(Guid id);
    }

    /// <summary>The plasma-status changes the exam-info and SPEP validations made (浆员状态变更).</summary>
    public partial class ModifiedPlasmaStatusService : ServiceBase, IModifiedPlasmaStatusService
    {
        public ModifiedPlasmaStatusService(Guid userId) : base(userId) { }

        /// <summary>
        /// Copies the change's fields, then attaches the registration that the caller built.
        /// </summary>
        internal static ModifiedPlasmaStatusDTO ToDto(ModifiedPlasmaStatus m, RegistrationDTO registration)
        {
            var dto = m.CopyTo(new ModifiedPlasmaStatusDTO());
            dto.Registration = registration;
            return dto;
        }

        /// <summary>The archive's latest change; NotFoundException when there is none.</summary>
        public ModifiedPlasmaStatusDTO GetLastModifiedPlasmaStatusByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
            {
                // The cast to Guid? makes an archive without changes yield null instead of an
                // empty Guid, so the throw below fires.
                var id = db.ModifiedPlasmaStatuses.Where(m => m.ArchiveId == archiveId).OrderByDescending(m => m.Created)
                    .Select(m => (Guid?)m.Id).FirstOrDefault();
                return GetModifiedPlasmaStatus(id ?? throw new NotFoundException(archiveId.ToString()));
            }
        }

        /// <summary>The change with its registration and donor; NotFoundException when there is none.</summary>
        public ModifiedPlasmaStatusDTO GetModifiedPlasmaStatus(Guid id)
        {
            using (var db = NewContext())
            {
                var m = db.ModifiedPlasmaStatuses.FirstOrDefault(e => e.Id == id) ?? throw new NotFoundException(id.ToString());
                // First rather than FirstOrDefault, so a change whose registration or archive row
                // is absent throws InvalidOperationException, not NotFoundException.
                var r = db.Registrations.First(e => e.Id == m.RegistrationId);
                return ToDto(m, RegistrationService.ToDto(r, db.Archives.Include("PersonalInfo").First(a => a.Id == r.ArchiveId)));
            }
        }
    }
}
