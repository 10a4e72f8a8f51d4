/*
 * Stores purchase plans and their lines: lists and reads them as DTOs, creates them, replaces them
 * while unaudited and marks them audited. Create and Update both work out Amount from the DTO's
 * lines through Amount and stage new line rows through AddLines, and both then call SaveChanges
 * once. Update deletes the old lines before adding the new ones.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public interface IPurchasePlanService
    {
        IList<PurchasePlanDTO> GetPurchasePlans(string billNum, DateTime from, DateTime to, int offset, int limit, out int total);
        PurchasePlanDTO GetPurchasePlan(Guid id);
        PurchasePlanDTO CreatePurchasePlan(PurchasePlanDTO dto);
        bool UpdatePurchasePlan(PurchasePlanDTO dto);
        bool AuditPurchasePlan(Guid id, string auditor);
    }

    /// <summary>Purchase plans: what is to be bought; they move no stock.</summary>
    public class PurchasePlanService : ServiceBase, IPurchasePlanService
    {
        public PurchasePlanService(Guid userId) : base(userId) { }

        /// <summary>One page of the plans created from..to whose number holds billNum, newest first.</summary>
        public IList<PurchasePlanDTO> GetPurchasePlans(string billNum, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                // Both ends of the range are inclusive, so a to of midnight leaves out plans
                // created later that day.
                var query = db.PurchasePlans.Where(p => p.Created >= from && p.Created <= to);
                // A blank billNum skips this filter; otherwise the number matches as a substring.
                if (!string.IsNullOrWhiteSpace(billNum)) query = query.Where(p => p.BillNum.Contains(billNum));
                return query.OrderByDescending(p => p.Created).Page(offset, limit, out total).Select(p => new PurchasePlanDTO().Fill(p)).ToList();
            }
        }

        public PurchasePlanDTO GetPurchasePlan(Guid id)
        {
            using (var db = NewContext())
            {
                var plan = db.PurchasePlans.Find(id) ?? throw new NotFoundException(id.ToString());
                var dto = new PurchasePlanDTO().Fill(plan);
                // The lines are read while the context is still open, ordered by NeedDate.
                dto.PurchasePlanDetails = plan.PurchasePlanDetails.OrderBy(d => d.NeedDate)
                    .Select(d => new PurchasePlanDetailDTO { Goods = d.Goods.ToDto() }.Fill(d)).ToList();
                return dto;
            }
        }

        public PurchasePlanDTO CreatePurchasePlan(PurchasePlanDTO dto)
        {
            var id = Guid.NewGuid();
            using (var db = NewContext())
            {
                // Amount comes from the initializer and is kept out of Fill, as are Id and the
                // audit fields, so the caller cannot set any of them.
                var plan = db.PurchasePlans.Add(new PurchasePlan { Id = id, Amount = Amount(dto) }.Fill(dto, "Id", "Audited", "Auditor", "Amount"));
                AddLines(db, plan, dto);
                db.SaveChanges();
            }
            // The plan is read back in a fresh context so the result matches GetPurchasePlan,
            // lines included.
            return GetPurchasePlan(id);
        }

        /// <summary>Replaces the header and the lines of a plan not audited yet; false for an audited one.</summary>
        public bool UpdatePurchasePlan(PurchasePlanDTO dto)
        {
            using (var db = NewContext())
            {
                // Include loads the old lines so they can be removed in the same save.
                var plan = db.PurchasePlans.Include(p => p.PurchasePlanDetails).FirstOrDefault(p => p.Id == dto.Id);
                if (plan == null || plan.Audited) return false;
                // Amount is recomputed after Fill; for example, lines of 2.5 x 4 and 10 x 1 give
                // 20.
                plan.Fill(dto, "Id", "BillNum", "Created", "Creator", "Audited", "Auditor", "Amount").Amount = Amount(dto);
                // ToList copies the lines so the removal does not alter the collection it
                // enumerates.
                db.PurchasePlanDetails.RemoveRange(plan.PurchasePlanDetails.ToList());
                AddLines(db, plan, dto);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Marks the plan audited; false when it is missing or audited before.</summary>
        public bool AuditPurchasePlan(Guid id, string auditor)
        {
            using (var db = NewContext())
            {
                var plan = db.PurchasePlans.Find(id);
                if (plan == null || plan.Audited) return false;
                plan.Audited = true;
                plan.Auditor = auditor;
                plan.AuditingDate = DateTime.Now;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// An empty line list gives 0.
        /// </summary>
        private static float Amount(PurchasePlanDTO dto) => dto.PurchasePlanDetails.Sum(d => d.Price * d.Quantity);

        /// <summary>
        /// Each line gets a new Id and the plan's Id, and both are kept out of Fill. The lines are
        /// only staged here, and the caller saves them.
        /// </summary>
        private static void AddLines(PowerContext db, PurchasePlan plan, PurchasePlanDTO dto)
        {
            foreach (var line in dto.PurchasePlanDetails)
                db.PurchasePlanDetails.Add(new PurchasePlanDetail { Id = Guid.NewGuid(), PurchasePlanId = plan.Id }.Fill(line, "Id", "PurchasePlanId"));
        }
    }
}
