using CALNELIA.Utility.Enum;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    /// <summary>
    /// A flat row that mixes goods, producer and stock figures. Unlike the other models, it does
    /// not derive from ModelBase.
    /// </summary>
    public class CategoryGoodsModel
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
         /// 价格
         /// </summary>
         [Display(Name = "价格")]
         public float Price { get; set; }


         /// <summary>
         /// 生产厂商
         /// </summary>
         [Display(Name = "生产厂商")]
         public string ProductorName { get; set; }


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
         /// 批次
         /// </summary>
         [Display(Name = "批次")]
         public string Batch { get; set; }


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
         /// 现有库存
         /// </summary>
         [Display(Name = "现有库存")]
         public float Quantity { get; set; }



        /// <summary>
        /// These dates are strings, not DateTime, so no date format is enforced here.
        /// </summary>
        public string ProducedDate { get; set; }
        /// <summary>
        /// A string like ProducedDate. An empty value is not rejected by this type.
        /// </summary>
        public string ExpiredDate { get; set; }

         /// <summary>
         /// 库存记录id
         /// </summary>
        public Guid InventoryId { get; set; }


        /// <summary>
        /// GoodsId
        /// </summary>
         public Guid GoodsId { get; set; }


         /// <summary>
         /// 备注
         /// </summary>
         [Display(Name = "备注")]
         public string Remark { get; set; }
    }
}
