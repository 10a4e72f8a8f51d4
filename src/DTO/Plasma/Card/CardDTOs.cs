/*
 * Plasma card records of a donor archive: a card status entry with its remark and creator, and a
 * card hand-out with the card number and who handled it.
 */
using System;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Card
{
    public class PlasmaCardRecordDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public ArchiveDTO Archive { get; set; }
        /// <summary>
        /// Status is the card status this entry records, and Archive may carry the loaded archive
        /// for ArchiveId.
        /// </summary>
        public CardStatusEnum Status { get; set; }
        public string Remark { get; set; }
        public Guid CreatorId { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    public class DeliverRecordDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public ArchiveDTO Archive { get; set; }
        public string CardSn { get; set; }
        public string HandlerName { get; set; }
        public DateTime Created { get; set; }
    }
}
