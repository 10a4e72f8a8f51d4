/*
 * Holds a stock-in bill for one repository: header fields for its type, dates and amount, its
 * audit, review and cancel states, and its detail lines. CheckDuplicateDetail validates those
 * lines by grouping them per goods and rejecting any goods that appears twice with the same batch,
 * so a caller can refuse such a bill before saving it. RepositoryId and Repository both refer to
 * the target repository.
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
    public class RepositoryInModel : ModelBase
    {
        /// <summary>
        /// 单号
        /// </summary>
        [Display(Name = "单号")]
        public string BillNum { get; set; }


        /// <summary>
        /// 类型
        /// </summary>
        [Display(Name = "类型")]
        public RepositoryInTypeEnum Type { get; set; }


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
         /// 入库日期
         /// </summary>
         [Display(Name = "入库日期")]
         [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}")]
         public DateTime InDate { get; set; }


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
         [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}")]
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
        /// 复核人
        /// </summary>
         [Display(Name = "复核人")]
         public string Reviewer { get; set; }


         /// <summary>
         /// 复核时间
         /// </summary>
         [Display(Name = "复核时间")]
         [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}")]
         public DateTime ReviewDate { get; set; }


        /// <summary>
        /// 复核标志
        /// </summary>
         [Display(Name = "复核标志")]
         public bool Reviewed { get; set; }


        /// <summary>
        /// 取消标志
        /// </summary>
         [Display(Name = "取消标志")]
         public bool Canceled { get; set; }


        /// <summary>
        /// 备注
        /// </summary>
         [Display(Name = "备注")]
         public string Remark { get; set; }


        /// <summary>
        /// 修改时间
        /// </summary>
         [Display(Name = "修改时间")]
         [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}")]
         public DateTime Updated { get; set; }

        /// <summary>
        /// Full repository record for display; nothing here keeps it in step with RepositoryId.
        /// </summary>
        public RepositoryModel Repository { get; set; }
        /// <summary>
        /// CheckDuplicateDetail reads this list, so it must be assigned before that call; a null
        /// list makes GroupBy throw ArgumentNullException.
        /// </summary>
        public IList<RepositoryInDetailModel> RepositoryInDetails { get; set; }

        /// <summary>
        /// Returns true when no two lines share both GoodsId and Batch, and false at the first such
        /// pair. Example: lines (A, "b1"), (A, "b2"), (B, "b1") give true, and adding a second (A,
        /// "b1") gives false. An empty list gives true.
        /// </summary>
        public bool CheckDuplicateDetail()
        {
            // Grouping by GoodsId means only lines of the same goods are compared with each other.
            var groups = RepositoryInDetails.GroupBy(d => d.GoodsId);
            foreach (var sameGoods in groups)
            {
                // A fresh dictionary for each goods, so the same batch under different goods is
                // allowed; only its keys are used, and the value 1 is never read.
                Dictionary<string, int> batchCheckDict = new Dictionary<string, int>();

                foreach (var detail in sameGoods.ToList())
                {
                    // A null Batch makes ContainsKey throw ArgumentNullException, so every line
                    // needs a batch string. Keys compare ordinally and case-sensitively, so "B1"
                    // and "b1" count as different batches.
                    if (batchCheckDict.ContainsKey(detail.Batch))
                        return false;
                    else
                        batchCheckDict.Add(detail.Batch, 1);
                }
            }
            // Reached only when every goods group had distinct batches.
            return true;
        }
    }
}
