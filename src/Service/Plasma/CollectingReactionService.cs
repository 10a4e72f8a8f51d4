/*
 * Keeps adverse reactions at collection. Each reaction has symptom items, handling items and
 * follow-up records, stored in their own tables and keyed by the reaction id. Each method opens
 * its own context. ToDto assembles a full reaction with both item lists, its registration and its
 * archive, and the paged list and both single reads use it. Create and update write the reaction
 * and its items, through SetItems, in one SaveChanges, and update replaces the items wholesale.
 * Follow-up records are read and written by their own methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface ICollectingReactionService
    {
        List<CollectingReactionDTO> GetCollectingReactionsByArchiveId(Guid archiveId);
        IList<CollectingReactionDTO> GetCollectingReactions(string supplySn, string crteria, DateTime from, DateTime to, int offset, int limit, out int total);
        CollectingReactionDTO GetCollectingReaction(Guid registrationId);
        CollectingReactionDTO GetCollectingReactionById(Guid id);
        bool CreateCollectingReaction(CollectingReactionDTO dto);
        bool UpdateCollectingReaction(CollectingReactionDTO dto);
        IList<CollectingReactionFollowRecordDTO> GetCollectingReactionFollowRecord(Guid collectingReactionId);
        CollectingReactionFollowRecordDTO GetCollectingReactionFollowRecordById(Guid id);
        bool CreateCollectingReactionFollowRecord(CollectingReactionFollowRecordDTO dto);
        bool UpdateCollectingReactionFollowRecord(CollectingReactionFollowRecordDTO dto);
    }

    /// <summary>The donors' adverse reactions at collection (献浆反应).</summary>
    public partial class CollectingReactionService : ServiceBase, ICollectingReactionService
    {
        public CollectingReactionService(Guid userId) : base(userId) { }

        /// <summary>The reactions at the archive's registrations with their symptoms, newest first.</summary>
        public List<CollectingReactionDTO> GetCollectingReactionsByArchiveId(Guid archiveId)
        {
            // Include brings each reaction's symptom items in the same query; unlike ToDto, this
            // list sets no handling items or registration.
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
    
        /// <summary>
        /// Runs four queries per reaction: symptoms, measures, registration and archive. First
        /// throws InvalidOperationException when the registration or its archive row is absent,
        /// instead of returning a partial DTO.
        /// </summary>
        private static CollectingReactionDTO ToDto(PowerContext db, CollectingReaction c)
        {
            var dto = c.CopyTo(new CollectingReactionDTO());
            dto.CollectingReactionItems = db.CollectingReactionItems.Where(i => i.CollectingReactionId == c.Id).ToList()
                .Select(i => i.CopyTo(new CollectingReactionItemDTO())).ToList();
            dto.CollectingReactionHandlingItems = db.CollectingReactionHandlingItems.Where(i => i.CollectingReactionId == c.Id).ToList()
                .Select(i => i.CopyTo(new CollectingReactionHandlingItemDTO())).ToList();
            var r = db.Registrations.First(e => e.Id == c.RegistrationId);
            dto.Registration = RegistrationService.ToDto(r, db.Archives.Include("PersonalInfo").First(a => a.Id == r.ArchiveId));
            return dto;
        }

        /// <summary>One page of the reactions recorded from..to at the matching registrations, newest first.</summary>
        public IList<CollectingReactionDTO> GetCollectingReactions(string supplySn, string crteria, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                // The archive join only narrows the reactions by crteria through
                // ArchiveService.Search; the archive isn't selected because ToDto fetches it
                // again.
                var q = from c in db.CollectingReactions
                        join r in db.Registrations on c.RegistrationId equals r.Id
                        join a in ArchiveService.Search(db, crteria, null, null) on r.ArchiveId equals a.Id
                        where c.Create >= @from && c.Create <= to
                        select new { c, r };
                // supplySn is trimmed, and null, empty or all-space input leaves the supply filter
                // off; a given value must equal the registration's SupplyNum exactly.
                var sn = supplySn?.Trim();
                if (!string.IsNullOrEmpty(sn)) q = q.Where(e => e.r.SupplyNum == sn);
                // total counts every match before paging.
                total = q.Count();
                // offset is a page number: offset 0 with limit 15 gives the first 15 rows. ToList
                // closes the SQL before ToDto runs its own queries per row.
                return q.OrderByDescending(e => e.c.Create).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(db, e.c)).ToList();
            }
        }

        /// <summary>The reaction at the registration; NoCollectingReactionException when there is none.</summary>
        public CollectingReactionDTO GetCollectingReaction(Guid registrationId)
        {
            // When a registration has more than one reaction, FirstOrDefault picks one without any
            // ordering.
            using (var db = NewContext())
                return ToDto(db, db.CollectingReactions.FirstOrDefault(c => c.RegistrationId == registrationId)
                    ?? throw new NoCollectingReactionException(registrationId.ToString()));
        }

        /// <summary>
        /// Looks the reaction up by its own id and maps it fully through ToDto; a missing one
        /// throws NoCollectingReactionException carrying that id.
        /// </summary>
        public CollectingReactionDTO GetCollectingReactionById(Guid id)
        {
            using (var db = NewContext())
                return ToDto(db, db.CollectingReactions.FirstOrDefault(c => c.Id == id) ?? throw new NoCollectingReactionException(id.ToString()));
        }

        /// <summary>
        /// Only adds rows to the context, and the caller's SaveChanges writes them. Entries with
        /// null or empty titles are skipped: three symptoms with one blank store two. Both DTO
        /// lists must be non-null. Each row gets a new Id and keeps only its title.
        /// </summary>
        private static void SetItems(PowerContext db, Guid reactionId, CollectingReactionDTO dto)
        {
            foreach (var i in dto.CollectingReactionItems.Where(i => !string.IsNullOrEmpty(i.ReactionTitle)))
                db.CollectingReactionItems.Add(new CollectingReactionItem { Id = Guid.NewGuid(), CollectingReactionId = reactionId, ReactionTitle = i.ReactionTitle });
            foreach (var i in dto.CollectingReactionHandlingItems.Where(i => !string.IsNullOrEmpty(i.HandlingTitle)))
                db.CollectingReactionHandlingItems.Add(new CollectingReactionHandlingItem { Id = Guid.NewGuid(), CollectingReactionId = reactionId, HandlingTitle = i.HandlingTitle });
        }

        /// <summary>Saves the reaction with its symptoms and measures.</summary>
        public bool CreateCollectingReaction(CollectingReactionDTO dto)
        {
            using (var db = NewContext())
            {
                // Any Id in the DTO is replaced by a new key.
                var c = dto.CopyTo(new CollectingReaction());
                c.Id = Guid.NewGuid();
                db.CollectingReactions.Add(c);
                // The items take c.Id, so the key has to be set before SetItems runs.
                SetItems(db, c.Id, dto);
                // The new key is written back into the DTO before saving, so the caller can refer
                // to the record afterwards.
                dto.Id = c.Id;
                // One SaveChanges inserts the reaction and its items together.
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the reaction's fields as given; its symptoms and measures are replaced by the given ones.</summary>
        public bool UpdateCollectingReaction(CollectingReactionDTO dto)
        {
            using (var db = NewContext())
            {
                var c = db.CollectingReactions.FirstOrDefault(e => e.Id == dto.Id) ?? throw new NoCollectingReactionException(dto.Id.ToString());
                // Every other DTO field overwrites the entity; the named ones keep their stored
                // values, so the reaction stays with its registration and creator.
                dto.CopyTo(c, "Id", "RegistrationId", "Create", "Creator");
                // Old symptoms and measures are deleted and the DTO's re-added, so an empty list
                // clears them; all of it goes out in the single SaveChanges below.
                db.CollectingReactionItems.RemoveRange(db.CollectingReactionItems.Where(i => i.CollectingReactionId == c.Id));
                db.CollectingReactionHandlingItems.RemoveRange(db.CollectingReactionHandlingItems.Where(i => i.CollectingReactionId == c.Id));
                SetItems(db, c.Id, dto);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The reaction's follow-ups, oldest first.</summary>
        public IList<CollectingReactionFollowRecordDTO> GetCollectingReactionFollowRecord(Guid collectingReactionId)
        {
            using (var db = NewContext())
                return db.CollectingReactionFollowRecords.Where(f => f.CollectingReactionId == collectingReactionId).OrderBy(f => f.FollowTime)
                    .ToList().Select(f => f.CopyTo(new CollectingReactionFollowRecordDTO())).ToList();
        }

        public CollectingReactionFollowRecordDTO GetCollectingReactionFollowRecordById(Guid id)
        {
            using (var db = NewContext())
                return db.CollectingReactionFollowRecords.FirstOrDefault(f => f.Id == id).CopyTo(new CollectingReactionFollowRecordDTO())
                    ?? throw new NoCollectingReactionException(id.ToString());
        }

        /// <summary>
        /// The follow-up is inserted as given, including its CollectingReactionId, with a new Id
        /// that is written back into the DTO.
        /// </summary>
        public bool CreateCollectingReactionFollowRecord(CollectingReactionFollowRecordDTO dto)
        {
            using (var db = NewContext())
            {
                var f = dto.CopyTo(new CollectingReactionFollowRecord());
                f.Id = Guid.NewGuid();
                db.CollectingReactionFollowRecords.Add(f);
                dto.Id = f.Id;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the follow-up's person, time and text.</summary>
        public bool UpdateCollectingReactionFollowRecord(CollectingReactionFollowRecordDTO dto)
        {
            using (var db = NewContext())
            {
                // A missing follow-up throws rather than returning false.
                var f = db.CollectingReactionFollowRecords.FirstOrDefault(e => e.Id == dto.Id) ?? throw new NoCollectingReactionException(dto.Id.ToString());
                f.FollowPerson = dto.FollowPerson;
                f.FollowTime = dto.FollowTime;
                f.Context = dto.Context;
                // Update is stamped with the server clock; CollectingReactionId keeps its stored
                // value, so the follow-up stays with its reaction.
                f.Update = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }
    }
}
