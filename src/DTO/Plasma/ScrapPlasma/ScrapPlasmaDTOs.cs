/*
 * Carries a scrapped plasma bag's record between service and page: who handled it, why and when,
 * its optional package, its audit state, and the bag itself as a nested PlasmaDTO from the storage
 * DTOs.
 */
using System;
using CALNELIA.DTO.Plasma.PlasmaStorage;

namespace CALNELIA.DTO.Plasma.ScrapPlasma
{
    /// <summary>A scrapped bag with the bag (and its registration and donor); Name: the donor's name.</summary>
    public class ScrapPlasmaRecordDTO
    {
        public Guid Id { get; set; }
        public Guid PlasmaId { get; set; }
        public string Handler { get; set; }
        public string Name { get; set; }
        public string Reason { get; set; }
        public string Remark { get; set; }
        public DateTime ScrapDate { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Both nullable, so a scrapped bag need not belong to a package.
        /// </summary>
        public Guid? PackageId { get; set; }
        public int? PackNum { get; set; }
        public string HandleInfo { get; set; }
        public string HandleImg { get; set; }
        public bool IsAudit { get; set; }
        public Guid? AuditUserId { get; set; }
        public DateTime? AuditTime { get; set; }
        public string AuditUserName { get; set; }
        public PlasmaDTO Plasma { get; set; }
    }
}
