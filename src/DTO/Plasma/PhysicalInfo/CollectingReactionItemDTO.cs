using System;

namespace CALNELIA.DTO.Plasma.PhysicalInfo
{
    /// <summary>One symptom chosen for an adverse donation reaction.</summary>
    public class CollectingReactionItemDTO
    {
        public Guid Id { get; set; }
        public Guid CollectingReactionId { get; set; }
        public string ReactionTitle { get; set; }
    }

    /// <summary>One measure taken while handling an adverse donation reaction.</summary>
    public class CollectingReactionHandlingItemDTO
    {
        public Guid Id { get; set; }
        public Guid CollectingReactionId { get; set; }
        public string HandlingTitle { get; set; }
    }
}
