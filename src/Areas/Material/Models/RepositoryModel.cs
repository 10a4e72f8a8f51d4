/*
 * Describes a warehouse with its name and code, an optional department, availability and
 * main-store flags, a remark and timestamps. Stock-in and stock-out bills refer to it through
 * RepositoryId and their Repository property.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    /// <summary>
    /// DeptId is nullable, so a repository may have no department, while Created and Updated are
    /// DateTime.MinValue if never set.
    /// </summary>
    public class RepositoryModel : ModelBase
    {
        /// <summary>
        /// 库名
        /// </summary>
         [Display(Name = "仓库名字")]
         public string Name { get; set; }


        /// <summary>
        /// 仓库编码
        /// </summary>
         [Display(Name = "仓库编码")]
         public string Code { get; set; }


         /// <summary>
         /// 部门
         /// </summary>
         [Display(Name = "部门")]
         public Guid? DeptId { get; set; }


         /// <summary>
         /// 是否可用
         /// </summary>
         [Display(Name = "是否可用")]
         public bool Available { get; set; }


         /// <summary>
         /// 描述
         /// </summary>
         [Display(Name = "描述")]
         public string Remark { get; set; }


         /// <summary>
         /// 创建时间
         /// </summary>
         [Display(Name = "创建时间")]
         public DateTime Created { get; set; }


         /// <summary>
         /// 更新时间
         /// </summary>
         [Display(Name = "更新时间")]
         public DateTime Updated { get; set; }


         /// <summary>
         /// 是否主库
         /// </summary>
         [Display(Name = "是否主库")]
         public bool IsMain { get; set; }
    }
}
