/*
 * Carries one archive's plasma status for a station, keyed by ArchiveId together with StationCode,
 * with Updated as its timestamp.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Message
{
    /// <summary>An archive's plasma status at this station.</summary>
    public class PlasmaStatusMessageDTO
    {
        public Guid ArchiveId { get; set; }
        public string StationCode { get; set; }
        public PlasmaStatusEnum PlasmaStatus { get; set; }
        public DateTime Updated { get; set; }
    }
}
