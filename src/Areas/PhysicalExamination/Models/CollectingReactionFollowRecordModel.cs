/*
 * Models follow-up records written against a collecting reaction, and a display variant that adds
 * a list of such records.
 */
using CALNELIA.Database.Entity;
using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class CollectingReactionFollowRecordModel : RecordEntityBase
    {
        /// <summary>
        /// Links the record to its reaction; CollectingReaction is the navigation model for the
        /// same link.
        /// </summary>
        public Guid CollectingReactionId { get; set; }
        public DateTime Create { get; set; }
        public DateTime Update { get; set; }
        public string FollowPerson { get; set; }
        public DateTime FollowTime { get; set; }
        public string Context { get; set; }

        public CollectingReactionModel CollectingReaction { get; set; }
    }

    /// <summary>
    /// Inherits every field of a single follow-up record, so one object carries one record's fields
    /// and the record list together.
    /// </summary>
    public class CollectingReactionFollowRecordDisplayModel : CollectingReactionFollowRecordModel
    {
        public List<CollectingReactionFollowRecordModel> CollectingReactionFollowRecords { get; set; }
    }
}
