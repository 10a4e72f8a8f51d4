using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PhysicalInfo;

namespace CALNELIA.Service.Plasma
{
    public partial interface ICollectingReactionService
    {
        IList<CollectingReactionDTO> GetCollectingReactionsByArchiveId(Guid archiveId);
    }

    /// <summary>The donors' adverse reactions at collection (献浆反应).</summary>
    public partial class CollectingReactionService : ServiceBase, ICollectingReactionService
    {
        public CollectingReactionService(Guid userId) : base(userId) { }

        /// <summary>The reactions at the archive's registrations with their symptoms, newest first.</summary>
        public IList<CollectingReactionDTO> GetCollectingReactionsByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return (from c in db.CollectingReactions.Include("CollectingReactionItems")
                        join r in db.Registrations on c.RegistrationId equals r.Id
                        where r.ArchiveId == archiveId
                        orderby c.Create descending
                        select c).ToList()
                    .Select(c =>
                    {
                        var dto = c.CopyTo(new CollectingReactionDTO());
                        dto.CollectingReactionItems = c.CollectingReactionItems.Select(i => i.CopyTo(new CollectingReactionItemDTO())).ToList();
                        return dto;
                    }).ToList();
        }
    }
}
