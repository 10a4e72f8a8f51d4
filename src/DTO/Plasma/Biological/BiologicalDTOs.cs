/*
 * Records one biological response of a donor archive, with its type and date and who created it
 * when.
 */
using System;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Biological
{
    /// <summary>A biological response (生物反应) of a donor.</summary>
    public class BiologicalResponseDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// ArchiveId is the key, while Archive may carry the loaded archive and IdNum the donor's
        /// ID number beside it.
        /// </summary>
        public Guid ArchiveId { get; set; }
        public ArchiveDTO Archive { get; set; }
        public string IdNum { get; set; }
        public BiologicalResponseEnum ResponseType { get; set; }
        public DateTime ResponseDate { get; set; }
        public DateTime Created { get; set; }
        public string Creator { get; set; }
        public Guid CreatorId { get; set; }
    }
}
