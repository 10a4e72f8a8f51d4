using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    /// <summary>
    /// Shared attributes of a goods kind. Separate GoodsModel records point back to this group.
    /// </summary>
    public class GoodsGroupModel : ModelBase
    {
        /// <summary>
         /// 物资编码
         /// </summary>

         [Display(Name = "物资编码")]
         public string Code { get; set; }


        /// <summary>
        /// 物资名
        /// </summary>

         [Display(Name = "物资名")]
         public string Name { get; set; }


         /// <summary>
         /// 分类
         /// </summary>
         [Display(Name = "分类")]
         public string CategoryId { get; set; }


        /// <summary>
        /// 规格
        /// </summary>

         [Display(Name = "规格")]
         public string Specification { get; set; }


        /// <summary>
        /// 型号
        /// </summary>
         [Display(Name = "型号")]
         public string Models { get; set; }


        /// <summary>
        /// 单位
        /// </summary>
         [Display(Name = "单位")]
         public string Unit { get; set; }


         /// <summary>
         /// 有效期（天）
         /// </summary>
         [Display(Name = "有效期（天）")]
         public int Expired { get; set; }


        /// <summary>
        /// 状态
        /// </summary>

         [Display(Name = "状态")]
         public string Status { get; set; }


        /// <summary>
        /// 拼音助记码
        /// </summary>

         [Display(Name = "拼音助记码")]
         public string PinYin { get; set; }


        /// <summary>
        /// 库存上限
        /// </summary>

         [Display(Name = "库存上限")]
         public float UpperLimit { get; set; }


        /// <summary>
        /// 库存下限
        /// </summary>

         [Display(Name = "库存下限")]
         public float LowerLimit { get; set; }


        /// <summary>
        /// 上限开关
        /// </summary>

         [Display(Name = "上限开关")]
         public bool UpperSwitch { get; set; }


        /// <summary>
        /// 下限开关
        /// </summary>

         [Display(Name = "下限开关")]
         public bool LowerSwitch { get; set; }


        /// <summary>
        /// 是否需要二次审核
        /// </summary>

         [Display(Name = "是否需要二次审核")]
         public SpecialFlagEnum SpecialFlag { get; set; }


        /// <summary>
        /// 录入人
        /// </summary>

         public string Creator { get; set; }


        /// <summary>
        /// 录入时间
        /// </summary>

         public DateTime Created { get; set; }


        /// <summary>
        /// 备注
        /// </summary>

         [Display(Name = "备注")]
         public string Remark { get; set; }


        /// <summary>
        /// 修改时间
        /// </summary>

         public DateTime Updated { get; set; }

        /// <summary>
        /// 过期预警开关
        /// </summary>
        
         [Display(Name = "过期预警")]
         public bool ExpiredWarningSwitch { get; set; }

        /// <summary>
        /// 有效期预警天数
        /// </summary>
        
         [Display(Name = "有效期预警天数")]
         public int ExpiredWarningDays { get; set; }

        /// <summary>
        /// The category navigation object. CategoryId holds only the key.
        /// </summary>
        public CategoryModel Category { get; set; }
        /// <summary>
        /// A display copy of the category name. It is not kept in step with Category by this type.
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// The goods records that belong to this group.
        /// </summary>
        public IList<GoodsModel> Goodses { get; set; }
    }
}
