/*
 * Entities for the materials stock: categories and producers, goods kinds (GoodsGroup) and their
 * per-producer Goods, repositories, per-batch stock, in- and out-bills with their detail lines,
 * and purchase plans. Unlike the lab entities, these carry virtual navigation properties next to
 * their foreign-key ids. Parent entities start with an empty List of children, so lines can be
 * added to a newly constructed group, bill or plan without a null check. RepositoryIn and
 * RepositoryOut share header fields through the abstract MaterialBill, and their line classes
 * share MaterialBillDetail. Each line points back to its bill through its own id property.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>物资分类</summary>
    public class Category
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
    }

    /// <summary>生产厂商</summary>
    public class Producer
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Remark { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A kind of goods (物资); each of its producers makes one Goods.</summary>
    public class GoodsGroup
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid CategoryId { get; set; }
        /// <summary>
        /// CategoryId and the virtual Category reference are two views of one link, and nothing in
        /// this class keeps them in step.
        /// </summary>
        public virtual Category Category { get; set; }
        public string Specification { get; set; }
        public string Model { get; set; }
        public string Unit { get; set; }
        public int Expired { get; set; }
        public string Status { get; set; }
        public string PinYin { get; set; }
        /// <summary>
        /// Each stock limit has its own on/off switch, UpperSwitch and LowerSwitch, stored
        /// separately from the limit value.
        /// </summary>
        public float UpperLimit { get; set; }
        public float LowerLimit { get; set; }
        public bool UpperSwitch { get; set; }
        public bool LowerSwitch { get; set; }
        public SpecialFlagEnum SpecialFlag { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// ExpiredWarningSwitch pairs with ExpiredWarningDays as a switch and a day count.
        /// </summary>
        public bool ExpiredWarningSwitch { get; set; }
        public int ExpiredWarningDays { get; set; }
        /// <summary>
        /// Starts as an empty List, so a freshly constructed group never has a null Goodses;
        /// anything that assigns the property can replace the list.
        /// </summary>
        public virtual ICollection<Goods> Goodses { get; set; } = new List<Goods>();
    }

    /// <summary>A goods kind from one producer: what stock and bills hold.</summary>
    public class Goods
    {
        /// <summary>
        /// Joins one GoodsGroup to one Producer. Both references are virtual, each with a matching
        /// non-nullable id.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid GoodsGroupId { get; set; }
        public virtual GoodsGroup GoodsGroup { get; set; }
        public Guid ProducerId { get; set; }
        public virtual Producer Producer { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>仓库: the one main repository, or a department's.</summary>
    public class Repository
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// DeptId is nullable, which fits a repository that has no department, such as the main
        /// one.
        /// </summary>
        public bool IsMain { get; set; }
        public Guid? DeptId { get; set; }
        public bool Available { get; set; }
        public string Remark { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>Stock of one batch of goods in a repository.</summary>
    public class InventoryDetail
    {
        public Guid Id { get; set; }
        public string Batch { get; set; }
        /// <summary>
        /// Price and Quantity are floats, so a value like 0.1 is stored inexactly in binary. Totals
        /// built from many lines can carry small rounding differences.
        /// </summary>
        public float Price { get; set; }
        /// <summary>Quantity in stock now; 0 once the batch is used up.</summary>
        public float Quantity { get; set; }
        public string Unit { get; set; }
        public DateTime ProducedDate { get; set; }
        public DateTime ExpiredDate { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// This timestamp is named Update, not Updated as on most entities, and queries must use
        /// that name.
        /// </summary>
        public DateTime Update { get; set; }
        public Guid GoodsId { get; set; }
        public virtual Goods Goods { get; set; }
        public Guid RepositoryId { get; set; }
        public virtual Repository Repository { get; set; }
    }

    /// <summary>What in- and out-bills share.</summary>
    public abstract class MaterialBill
    {
        public Guid Id { get; set; }
        public string BillNum { get; set; }
        public Guid RepositoryId { get; set; }
        public virtual Repository Repository { get; set; }
        /// <summary>
        /// The bill stores its own IsMain flag rather than reading it through Repository.
        /// </summary>
        public bool IsMain { get; set; }
        public string Handler { get; set; }
        public string Invoice { get; set; }
        /// <summary>
        /// Amount is a float stored on the bill itself; nothing here recomputes it from the detail
        /// lines.
        /// </summary>
        public float Amount { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Auditor, AuditingDate and Audited make up the audit stamp. AuditingDate is a
        /// non-nullable DateTime, so before an audit it holds DateTime.MinValue unless it has been
        /// set; Audited is the flag that separates the two cases.
        /// </summary>
        public string Auditor { get; set; }
        public DateTime AuditingDate { get; set; }
        public bool Audited { get; set; }
        public bool Canceled { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>
    /// Fields shared by in-bill and out-bill lines: the goods, the batch, price, quantity, and the
    /// batch's produced and expiry dates. Each subclass adds the id of its bill.
    /// </summary>
    public abstract class MaterialBillDetail
    {
        public Guid Id { get; set; }
        public Guid GoodsId { get; set; }
        public virtual Goods Goods { get; set; }
        public string Batch { get; set; }
        public float Price { get; set; }
        public float Quantity { get; set; }
        public string Unit { get; set; }
        public DateTime ProducedDate { get; set; }
        public DateTime ExpiredDate { get; set; }
        /// <summary>
        /// Each line has its own SpecialFlag, stored apart from the one on GoodsGroup.
        /// </summary>
        public SpecialFlagEnum SpecialFlag { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>入库单: purchasing in, department requisition (KSLY) or other.</summary>
    public class RepositoryIn : MaterialBill
    {
        public RepositoryInTypeEnum Type { get; set; }
        public DateTime InDate { get; set; }
        /// <summary>
        /// RepositoryIn adds a review stage (Reviewer, ReviewDate, Reviewed) on top of the audit
        /// fields it inherits from MaterialBill.
        /// </summary>
        public string Reviewer { get; set; }
        public DateTime ReviewDate { get; set; }
        public bool Reviewed { get; set; }
        /// <summary>
        /// Starts as an empty List, like GoodsGroup.Goodses; RepositoryOut and PurchasePlan do the
        /// same with their lines.
        /// </summary>
        public virtual ICollection<RepositoryInDetail> RepositoryInDetails { get; set; } = new List<RepositoryInDetail>();
    }

    /// <summary>
    /// A line of a RepositoryIn, which points back to its bill by RepositoryInId only, with no
    /// navigation property to the bill.
    /// </summary>
    public class RepositoryInDetail : MaterialBillDetail
    {
        public Guid RepositoryInId { get; set; }
    }

    /// <summary>出库单: consumption (Other), department return, purchasing out or scrap.</summary>
    public class RepositoryOut : MaterialBill
    {
        public RepositoryOutTypeEnum Type { get; set; }
        public DateTime OutDate { get; set; }
        /// <summary>
        /// UserId is nullable, so an out-bill can be stored without a user.
        /// </summary>
        public Guid? UserId { get; set; }
        public virtual ICollection<RepositoryOutDetail> RepositoryOutDetails { get; set; } = new List<RepositoryOutDetail>();
    }

    /// <summary>
    /// A line of a RepositoryOut, which adds a free-text Reason for each line.
    /// </summary>
    public class RepositoryOutDetail : MaterialBillDetail
    {
        public Guid RepositoryOutId { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>采购计划</summary>
    public class PurchasePlan
    {
        public Guid Id { get; set; }
        public string BillNum { get; set; }
        public DateTime PlanningDate { get; set; }
        public string Planner { get; set; }
        /// <summary>
        /// Amount is a float held on the plan itself, as it is on the bills.
        /// </summary>
        public float Amount { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
        public string Auditor { get; set; }
        public DateTime AuditingDate { get; set; }
        public bool Audited { get; set; }
        public bool Urgent { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
        public virtual ICollection<PurchasePlanDetail> PurchasePlanDetails { get; set; } = new List<PurchasePlanDetail>();
    }

    /// <summary>
    /// A line of a PurchasePlan: the goods, its price and quantity, and the date it is needed by.
    /// </summary>
    public class PurchasePlanDetail
    {
        public Guid Id { get; set; }
        public Guid PurchasePlanId { get; set; }
        public Guid GoodsId { get; set; }
        public virtual Goods Goods { get; set; }
        public float Price { get; set; }
        public float Quantity { get; set; }
        public DateTime NeedDate { get; set; }
        public string Remark { get; set; }
        public DateTime Update { get; set; }
    }
}
