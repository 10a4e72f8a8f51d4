/*
 * Describes materials management. Categories and producers describe goods, GoodsGroupDTO collects
 * the GoodsDTO items of one kind, and InventoryDTO holds stock per goods, repository and batch.
 * The in and out bills share their header fields through the abstract MaterialBillDTO and their
 * line fields through MaterialBillDetailDTO. Each subclass adds its own type enum, its date and a
 * default-empty list of its own detail type. Purchase plans have the same header-and-lines shape
 * but inherit from neither base.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Materials
{
    public class CategoryDTO
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
    }

    public class ProducerDTO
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

    /// <summary>A kind of goods (物资) and the goods of its producers.</summary>
    public class GoodsGroupDTO
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// CategoryId and Category both name the category, and nothing here keeps them in step, so
        /// a mapper has to fill each one itself.
        /// </summary>
        public Guid CategoryId { get; set; }
        public CategoryDTO Category { get; set; }
        public string Specification { get; set; }
        public string Model { get; set; }
        public string Unit { get; set; }
        public int Expired { get; set; }
        public string Status { get; set; }
        public string PinYin { get; set; }
        /// <summary>
        /// Each stock limit has its own switch flag; a limit keeps its value even when its switch
        /// is false, since the fields are independent.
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
        /// Works with ExpiredWarningDays as a switch-and-value pair, in the same way as the stock
        /// limits.
        /// </summary>
        public bool ExpiredWarningSwitch { get; set; }
        public int ExpiredWarningDays { get; set; }
        /// <summary>
        /// Has no initializer, unlike the bill detail lists, so it is null unless a mapper sets it.
        /// Each GoodsDTO points back through GoodsGroup, so a graph with both links filled is
        /// cyclic.
        /// </summary>
        public IList<GoodsDTO> Goodses { get; set; }
    }

    public class GoodsDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public GoodsGroupDTO GoodsGroup { get; set; }
        public ProducerDTO Producer { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
    }

    public class RepositoryDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public bool IsMain { get; set; }
        /// <summary>
        /// Nullable, so a repository can have no DeptId.
        /// </summary>
        public Guid? DeptId { get; set; }
        public bool Available { get; set; }
        public string Remark { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>Stock of one batch in a repository, or (sums) of one goods.</summary>
    public class InventoryDTO
    {
        public Guid Id { get; set; }
        public Guid GoodsId { get; set; }
        public GoodsDTO Goods { get; set; }
        public Guid RepositoryId { get; set; }
        /// <summary>
        /// The repository is carried as a name beside RepositoryId, with no RepositoryDTO
        /// reference, so the name is a copy that nothing here refreshes.
        /// </summary>
        public string RepositoryName { get; set; }
        public string Batch { get; set; }
        public float Price { get; set; }
        public float Quantity { get; set; }
        public string Unit { get; set; }
        public DateTime ProducedDate { get; set; }
        public DateTime ExpiredDate { get; set; }
        /// <summary>
        /// Named Update, not Updated as in most other types here, so any mapping by property name
        /// must use this spelling.
        /// </summary>
        public DateTime Update { get; set; }
    }

    /// <summary>
    /// Cannot be created on its own; RepositoryInDTO and RepositoryOutDTO extend it, so a field
    /// added here reaches both bill kinds.
    /// </summary>
    public abstract class MaterialBillDTO
    {
        public Guid Id { get; set; }
        public string BillNum { get; set; }
        public Guid RepositoryId { get; set; }
        /// <summary>
        /// Filled separately from RepositoryId; nothing ties the object to the id.
        /// </summary>
        public RepositoryDTO Repository { get; set; }
        /// <summary>
        /// Kept on the bill itself, apart from Repository.IsMain, so the two values can differ when
        /// only one is set.
        /// </summary>
        public bool IsMain { get; set; }
        public string Handler { get; set; }
        public string Invoice { get; set; }
        public float Amount { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
        public string Auditor { get; set; }
        /// <summary>
        /// Non-nullable, so a bill that has not been audited still has an AuditingDate:
        /// DateTime.MinValue if it was never assigned. Read Audited to know whether the date means
        /// anything.
        /// </summary>
        public DateTime AuditingDate { get; set; }
        public bool Audited { get; set; }
        /// <summary>
        /// Audited and Canceled are separate flags, so any combination, including both true, can be
        /// held.
        /// </summary>
        public bool Canceled { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>
    /// Abstract base for the in and out bill lines, which add only the id of their header bill
    /// (and, for out lines, a reason).
    /// </summary>
    public abstract class MaterialBillDetailDTO
    {
        public Guid Id { get; set; }
        public Guid GoodsId { get; set; }
        public GoodsDTO Goods { get; set; }
        public string Batch { get; set; }
        public float Price { get; set; }
        public float Quantity { get; set; }
        public string Unit { get; set; }
        public DateTime ProducedDate { get; set; }
        public DateTime ExpiredDate { get; set; }
        /// <summary>
        /// A separate copy of the flag that GoodsGroupDTO also carries; the line's value is not
        /// read from the goods group here.
        /// </summary>
        public SpecialFlagEnum SpecialFlag { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
    }

    public class RepositoryInDTO : MaterialBillDTO
    {
        public RepositoryInTypeEnum Type { get; set; }
        public DateTime InDate { get; set; }
        public string Reviewer { get; set; }
        /// <summary>
        /// ReviewDate and Reviewed work like AuditingDate and Audited: the date is non-nullable and
        /// means something only when Reviewed is true.
        /// </summary>
        public DateTime ReviewDate { get; set; }
        public bool Reviewed { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new bill can take lines without a null check.
        /// </summary>
        public IList<RepositoryInDetailDTO> RepositoryInDetails { get; set; } = new List<RepositoryInDetailDTO>();
    }

    public class RepositoryInDetailDTO : MaterialBillDetailDTO
    {
        /// <summary>
        /// Holds the Id of the RepositoryInDTO this line belongs to.
        /// </summary>
        public Guid RepositoryInId { get; set; }
    }

    public class RepositoryOutDTO : MaterialBillDTO
    {
        public RepositoryOutTypeEnum Type { get; set; }
        public DateTime OutDate { get; set; }
        /// <summary>
        /// Nullable, so an out bill can carry no UserId.
        /// </summary>
        public Guid? UserId { get; set; }
        public IList<RepositoryOutDetailDTO> RepositoryOutDetails { get; set; } = new List<RepositoryOutDetailDTO>();
    }

    public class RepositoryOutDetailDTO : MaterialBillDetailDTO
    {
        public Guid RepositoryOutId { get; set; }
        /// <summary>
        /// A free-text reason on each out line; in lines have no such field.
        /// </summary>
        public string Reason { get; set; }
    }

    /// <summary>
    /// Not derived from MaterialBillDTO, so it has no repository, invoice or cancel flag, and code
    /// written for bills does not accept it.
    /// </summary>
    public class PurchasePlanDTO
    {
        public Guid Id { get; set; }
        public string BillNum { get; set; }
        public DateTime PlanningDate { get; set; }
        public string Planner { get; set; }
        public float Amount { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
        public string Auditor { get; set; }
        /// <summary>
        /// Non-nullable like the bill audit dates; it is meaningful only when Audited is true.
        /// </summary>
        public DateTime AuditingDate { get; set; }
        public bool Audited { get; set; }
        public bool Urgent { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
        public IList<PurchasePlanDetailDTO> PurchasePlanDetails { get; set; } = new List<PurchasePlanDetailDTO>();
    }

    public class PurchasePlanDetailDTO
    {
        public Guid Id { get; set; }
        public Guid PurchasePlanId { get; set; }
        public Guid GoodsId { get; set; }
        public GoodsDTO Goods { get; set; }
        public float Price { get; set; }
        public float Quantity { get; set; }
        public DateTime NeedDate { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Spelled Update, as in InventoryDTO, not Updated.
        /// </summary>
        public DateTime Update { get; set; }
    }
}
