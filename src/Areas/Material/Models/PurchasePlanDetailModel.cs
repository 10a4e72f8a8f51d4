/*
 * Holds one line of a purchase plan: the goods, its price, quantity, needed-by date and remark.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class PurchasePlanDetailModel : ModelBase
    {
        /// <summary>
        /// Key of the owning plan; PurchasePlanModel lists these lines in PurchasePlanDetails.
        /// </summary>
        public Guid PurchasePlanId { get; set; }

        public Guid GoodsId { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public float Price { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public float Quantity { get; set; }


        /// <summary>
        /// 需求日期
        /// </summary>

        public DateTime NeedDate { get; set; }

        /// <summary>
        /// 备注
        /// </summary>

        public string Remark { get; set; }


         /// <summary>
         /// 修改时间
         /// </summary>
         public DateTime Update { get; set; }

         /// <summary>
         /// Full goods record for display, held alongside GoodsId; nothing in this class keeps the
         /// two in step.
         /// </summary>
         public GoodsModel Goods { get; set; }
    }
}
