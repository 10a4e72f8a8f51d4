/*
 * Stores and reads reference ranges for physical-exam items. Each range is one row for an item and
 * gender, holding an age span in months, a value span and two flags. Every method opens its own
 * context through NewContext and disposes it before returning, so no state carries over between
 * calls. ToDto is the one entity-to-DTO mapping, used by both the read path and the create path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPhysicalExaminationService
    {
        IList<PhysicalExamLimitDTO> GetPhysicalExamLimit(PhysicalExamLimitEnum item);
        PhysicalExamLimitDTO CreatePhysicalExamLimit(PhysicalExamLimitDTO limit);
        bool DeletePhysicalExamLimit(Guid id);
    }

    public partial class PhysicalExaminationService : ServiceBase, IPhysicalExaminationService
    {
        public PhysicalExaminationService(Guid userId) : base(userId) { }

        /// <summary>
        /// Copies every stored column, Id and Updated included, so a created range comes back
        /// exactly as it was saved.
        /// </summary>
        private static PhysicalExamLimitDTO ToDto(PhysicalExamLimit e) => new PhysicalExamLimitDTO
        {
            Id = e.Id, ItemName = e.ItemName, Gender = e.Gender, MinAgeMonth = e.MinAgeMonth, MaxAgeMonth = e.MaxAgeMonth,
            MinValue = e.MinValue, MaxValue = e.MaxValue, ContrelFlag = e.ContrelFlag, OverContrelFlag = e.OverContrelFlag,
            Updated = e.Updated
        };

        /// <summary>The reference ranges of one exam item, newest first.</summary>
        public IList<PhysicalExamLimitDTO> GetPhysicalExamLimit(PhysicalExamLimitEnum item)
        {
            // The rows are materialized with ToList before Select(ToDto), so the mapping runs in
            // memory rather than inside the database query. An item with no ranges yields an empty
            // list.
            using (var db = NewContext())
                return db.PhysicalExamLimits.Where(l => l.ItemName == item).OrderByDescending(l => l.Updated)
                    .ToList().Select(ToDto).ToList();
        }

        /// <summary>Saves a new range; Updated keeps the posted time, or now when none was posted.</summary>
        public PhysicalExamLimitDTO CreatePhysicalExamLimit(PhysicalExamLimitDTO dto)
        {
            // Id is always freshly generated, so any posted Id is ignored. Example: a DTO whose
            // Updated was never set holds default(DateTime), year 1, and is stamped with
            // DateTime.Now instead.
            var entity = new PhysicalExamLimit
            {
                Id = Guid.NewGuid(), ItemName = dto.ItemName, Gender = dto.Gender, MinAgeMonth = dto.MinAgeMonth,
                MaxAgeMonth = dto.MaxAgeMonth, MinValue = dto.MinValue, MaxValue = dto.MaxValue,
                ContrelFlag = dto.ContrelFlag, OverContrelFlag = dto.OverContrelFlag,
                Updated = dto.Updated == default(DateTime) ? DateTime.Now : dto.Updated
            };
            using (var db = NewContext())
            {
                db.PhysicalExamLimits.Add(entity);
                db.SaveChanges();
            }
            return ToDto(entity);
        }

        public bool DeletePhysicalExamLimit(Guid id)
        {
            using (var db = NewContext())
            {
                // An unknown id returns false without saving, so deleting the same range twice
                // gives true and then false.
                var limit = db.PhysicalExamLimits.FirstOrDefault(l => l.Id == id);
                if (limit == null) return false;
                db.PhysicalExamLimits.Remove(limit);
                db.SaveChanges();
                return true;
            }
        }
    }
}
