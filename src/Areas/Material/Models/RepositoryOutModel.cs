/*
 * Holds a stock-out bill labelled as a return: header fields for its type, date and amount, audit
 * and cancel flags, the repository, its detail lines and an optional user id. CheckDuplicateDetail
 * applies the same rule as the stock-in bill: within one goods, each batch may appear only once,
 * so a caller can reject a bill that repeats a goods and batch pair.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class RepositoryOutModel : ModelBase
    {
        [Display(Name = "退库单号")]
        public string BillNum { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
         [Display(Name = "类型")]
         public RepositoryOutTypeEnum Type { get; set; }


         /// <summary>
         /// 部门
         /// </summary>
         [Display(Name = "部门")]
         public Guid RepositoryId { get; set; }


         /// <summary>
         /// 是否主库
         /// </summary>
         [Display(Name = "是否主库")]
         public bool IsMain { get; set; }


         /// <summary>
         /// 经手人
         /// </summary>
         [Display(Name = "经手人")]
         public string Handler { get; set; }

         /// <summary>
         /// 退库日期
         /// </summary>
         [Display(Name = "退库日期")]
         public DateTime OutDate { get; set; }


         /// <summary>
         /// 合同编号
         /// </summary>
         [Display(Name = "合同编号")]
         public string Invoice { get; set; }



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
         /// 审核日期
         /// </summary>
         [Display(Name = "审核日期")]
         public DateTime AuditingDate { get; set; }


         /// <summary>
         /// 复核标志
         /// </summary>
         [Display(Name = "复核标志")]
         public bool Audited { get; set; }


         /// <summary>
         /// 作废标志
         /// </summary>
         [Display(Name = "作废标志")]
         public bool Canceled { get; set; }


         /// <summary>
         /// 备注
         /// </summary>
         [Display(Name = "备注")]
         public string Remark { get; set; }


         /// <summary>
         /// 最后更新
         /// </summary>
         [Display(Name = "最后更新")]
         public DateTime Updated { get; set; }

        /// <summary>
        /// Full repository record for display; nothing here keeps it in step with RepositoryId.
        /// </summary>
        public RepositoryModel Repository { get; set; }
        public IList<RepositoryOutDetailModel> RepositoryOutDetails { get; set; }

        /// <summary>
        /// Nullable, so a bill may have no user; nothing in this class reads it.
        /// </summary>
        public Guid? UserId { get; set; }


        /// <summary>
        /// Returns false at the first line whose GoodsId and Batch both repeat an earlier line,
        /// otherwise true, including for an empty list. Example: (A, "x"), (A, "y") passes; (A,
        /// "x"), (B, "x") passes; (A, "x"), (A, "x") fails.
        /// </summary>
        public bool CheckDuplicateDetail()
        {
            // RepositoryOutDetails must be assigned first; a null list makes GroupBy throw
            // ArgumentNullException.
            var groups = RepositoryOutDetails.GroupBy(d => d.GoodsId);
            foreach(var sameGoods in groups)
            {
                // Reset for each goods so batches are compared only within the same goods.
                Dictionary<string, int> batchCheckDict = new Dictionary<string, int>();

                foreach (var detail in sameGoods.ToList())
                {
                    // A line with a null Batch throws ArgumentNullException here instead of
                    // returning false.
                    if (batchCheckDict.ContainsKey(detail.Batch))
                        return false;
                    else
                        batchCheckDict.Add(detail.Batch, 1);
                }
            }
            return true;
        }
    }
}
