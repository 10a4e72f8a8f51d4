/*
 * Records a biological response and refuses the donor for it in one save. Find runs before
 * anything is added, so a missing archive leaves nothing staged. The reason text names the
 * response type's description and its date. The reason takes its Creator and Created from the DTO,
 * while the archive's Updated is the current time.
 */
using System;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Biological;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public partial interface IArchiveService
    {
        bool CreateRejectReasonByBiologicalResponse(BiologicalResponseDTO dto, PlasmaStatusEnum rejectType);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class ArchiveService
    {
        /// <summary>Records the donor's biological response and refuses him for it: a reject reason of the type, which becomes
        /// his plasma status. ArchiveNotFoundException when there is no such archive.</summary>
        public bool CreateRejectReasonByBiologicalResponse(BiologicalResponseDTO dto, PlasmaStatusEnum rejectType)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, dto.ArchiveId);
                var response = dto.CopyTo(new BiologicalResponse());
                // A fresh Id replaces any Id the DTO carried.
                response.Id = Guid.NewGuid();
                db.BiologicalResponses.Add(response);
                db.RejectPlasmaReasons.Add(new RejectPlasmaReason
                {
                    Id = Guid.NewGuid(), ArchiveId = archive.Id, RejectType = rejectType, Creator = dto.Creator, Created = dto.Created,
                    Reason = "生物反应：" + dto.ResponseType.ToDescription() + "（" + dto.ResponseDate.ToString("yyyy-MM-dd") + "）"
                });
                archive.PlasmaStatus = rejectType;
                archive.Updated = DateTime.Now;
                // The response, the reason and the status change are written together; true when
                // any row was saved.
                return db.SaveChanges() > 0;
            }
        }
    }
}
