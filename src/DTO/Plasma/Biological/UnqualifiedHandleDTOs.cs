/*
 * Two records of the unqualified-donor handling. One is per donor archive and holds the reason,
 * the plasma status he is changed to, the situation, the lab and quality findings, the handling
 * mode and dates, and the reviewer. The other is per bag and links to the first through
 * UnqualifiedArchiveId, carrying the bag's own reason.
 */
using System;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Biological
{
    /// <summary>The handling of an unqualified donor (不合格供浆者处理), with his archive.</summary>
    public class UnqualifiedArchiveHandleResponseDto
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string UnqualifiedArchiveReason { get; set; }
        public DateTime UnqualifiedResponseDate { get; set; }
        public PlasmaStatusEnum ChangeToStatus { get; set; }
        public UnqualifiedArchiveSituationEnum UnqualifiedArchiveSituation { get; set; }
        public LaboratoryInvestigationEnum LaboratoryInvestigation { get; set; }
        public QualityCheckEnum QualityCheck { get; set; }
        public string HandleMode { get; set; }
        public DateTime HandleDate { get; set; }
        public DateTime ResponseDate { get; set; }
        public string ReviewUser { get; set; }
        public Guid CreatorId { get; set; }
        public DateTime Created { get; set; }
        public ArchiveDTO Archive { get; set; }
    }

    /// <summary>A bag of the handled donor with the reason it is unqualified; SupplySn and DateCollected are the bag's.</summary>
    public class UnqualifiedPlasmaHandleResponseDto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// UnqualifiedArchiveId refers to an UnqualifiedArchiveHandleResponseDto's Id, so several
        /// bags can hang off one donor handling, each naming its PlasmaId.
        /// </summary>
        public Guid UnqualifiedArchiveId { get; set; }
        public Guid PlasmaId { get; set; }
        public string UnqualifiedPlasmaReason { get; set; }
        public string SupplySn { get; set; }
        public DateTime DateCollected { get; set; }
    }
}
