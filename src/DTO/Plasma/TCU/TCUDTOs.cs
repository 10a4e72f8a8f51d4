/*
 * Holds one TCU test of an archive: three items, each a decimal value paired with its own
 * TCUItemTesult, plus the plasma time and the archive as a nested ArchiveDTO.
 */
using System;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.TCU
{
    public class TCUTestDto
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// Nullable, so a test can exist without a registration.
        /// </summary>
        public Guid? RegistrationId { get; set; }
        public DateTime PlasmaTime { get; set; }
        public decimal DgcValue { get; set; }
        public TCUItemTesult DgcResult { get; set; }
        public decimal NsValue { get; set; }
        public TCUItemTesult NsResult { get; set; }
        public decimal XzValue { get; set; }
        public TCUItemTesult XzResult { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public ArchiveDTO Archive { get; set; }
    }
}
