using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    /// <summary>
    /// One goods line on a stock-out bill, keyed back to its bill by RepositoryOutId.
    /// </summary>
    public class RepositoryOutDetailModel : ModelBase
    {

        /// <summary>
        /// GoodsId
        /// </summary>

        public Guid GoodsId { get; set; }


        /// <summary>
        /// 出库单ID
        /// </summary>

        public Guid RepositoryOutId { get; set; }


        /// <summary>
        /// 批次
        /// </summary>

        public string Batch { get; set; }



        /// <summary>
        /// 价格
        /// </summary>

        public float Price { get; set; }


        /// <summary>
        /// 数量
        /// </summary>

        public float Quantity { get; set; }


        /// <summary>
        /// 单位
        /// </summary>

        public string Unit { get; set; }


        /// <summary>
        /// 生产日期
        /// </summary>

        public DateTime ProducedDate { get; set; }


        /// <summary>
        /// 有效日期
        /// </summary>

        public DateTime ExpiredDate { get; set; }


        /// <summary>
        /// 是否需要二次审核
        /// </summary>

        public SpecialFlagEnum SpecialFlag { get; set; }


        /// <summary>
        /// 备注
        /// </summary>

        public string Remark { get; set; }

        /// <summary>
        /// Has no display name, unlike most fields. A view that shows it must supply its own label.
        /// </summary>
        public string Reason { get; set; }


        /// <summary>
        /// 修改日期
        /// </summary>

        public DateTime Updated { get; set; }

        /// <summary>
        /// This navigation object may be unloaded even when GoodsId is set.
        /// </summary>
        public GoodsModel	Goods { get; set; }
    }
}
