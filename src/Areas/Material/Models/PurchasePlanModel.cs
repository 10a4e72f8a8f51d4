/*
 * Holds the header of a purchase plan, including its bill number, planning and audit information
 * and urgency flag, and carries its detail lines in PurchasePlanDetails. Each
 * PurchasePlanDetailModel points back to the plan through PurchasePlanId. Amount is a stored
 * value; nothing in this class recomputes it from the lines.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    /// <summary>
    /// AuditingDate is a plain DateTime, so a plan that was never audited holds DateTime.MinValue
    /// unless it is set. Amount is a float, so a total built from float prices and quantities can
    /// differ slightly from the exact decimal sum.
    /// </summary>
    public class PurchasePlanModel : ModelBase
    {
        /// <summary>
        /// 计划单号
        /// </summary>
         [Display(Name = "计划单号")]
         public string BillNum { get; set; }


         /// <summary>
         /// 计划日期
         /// </summary>
         [Display(Name = "计划日期")]
         public DateTime PlanningDate { get; set; }


         /// <summary>
         /// 计划人员
         /// </summary>
         [Display(Name = "计划人员")]
         public string Planner { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
         [Display(Name = "总金额")]
         public float Amount { get; set; }


         /// <summary>
         /// 录入人
         /// </summary>
         [Display(Name = "录入人")]
         public string Creator { get; set; }


         /// <summary>
         /// 录入时间
         /// </summary>
         [Display(Name = "录入时间")]
         public DateTime Created { get; set; }


         /// <summary>
         /// 审核人
         /// </summary>
         [Display(Name = "审核人")]
         public string Auditor { get; set; }


        /// <summary>
        /// 审核时间
        /// </summary>
         [Display(Name = "审核时间")]
         public DateTime AuditingDate { get; set; }


         /// <summary>
         /// 审核标志
         /// </summary>
         [Display(Name = "审核标志")]
         public bool Audited { get; set; }


         /// <summary>
         /// 急购标志
         /// </summary>
         [Display(Name = "急购标志")]
         public bool Urgent { get; set; }


         /// <summary>
         /// 备注
         /// </summary>
         [Display(Name = "备注")]
         public string Remark { get; set; }


         /// <summary>
         /// 最后修改时间
         /// </summary>
         [Display(Name = "最后修改时间")]
         public DateTime Updated { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until assigned and must be checked before it is
        /// iterated.
        /// </summary>
        public IList<PurchasePlanDetailModel> PurchasePlanDetails { get; set; }
    }
}
