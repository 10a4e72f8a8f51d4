using System;

namespace CALNELIA.Web.Areas.CountryAPI.Models
{
    /// <summary>
    /// A site summary for one period. Areas are decimal here, but Single in EquipmentModel.
    /// </summary>
    public class StationSummaryModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// da_time
        /// </summary>
        public string da_time { get; set; }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string jgmc { get; set; }

        /// <summary>
        /// A free string with no format check.
        /// </summary>
        public string shxydm { get; set; }

        /// <summary>
        /// 批准时间
        /// </summary>
        public string pzsj { get; set; }

        /// <summary>
        /// 批准文号
        /// </summary>
        public string pzwh { get; set; }

        /// <summary>
        /// 批准机关
        /// </summary>
        public string pzjg { get; set; }

        /// <summary>
        /// 经营时间
        /// </summary>
        public string jlsj { get; set; }

        /// <summary>
        /// An int code. This type does not constrain its range.
        /// </summary>
        public int gqynzyzt { get; set; }

        /// <summary>
        /// 停业起时间
        /// </summary>
        public string tyqssj { get; set; }

        /// <summary>
        /// 停业至时间
        /// </summary>
        public string tyjzsj { get; set; }

        /// <summary>
        /// 停业原因
        /// </summary>
        public string tyyy { get; set; }

        /// <summary>
        /// 其它说明
        /// </summary>
        public string tyyyms { get; set; }

        /// <summary>
        /// 所在单位
        /// </summary>
        public string sz_unit { get; set; }

        /// <summary>
        /// 法人
        /// </summary>
        public string fr { get; set; }

        /// <summary>
        /// 法人联系电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// A string code with no format check.
        /// </summary>
        public string xzqhdm { get; set; }

        /// <summary>
        /// 总占地面积
        /// </summary>
        public decimal zdzmj { get; set; }

        /// <summary>
        /// 总建筑面积
        /// </summary>
        public decimal zjzmj { get; set; }

        /// <summary>
        /// 卸装油罐区建筑面积
        /// </summary>
        public decimal xzyfjzmj { get; set; }

        /// <summary>
        /// 油污油水罐区建筑面积
        /// </summary>
        public decimal ywyfjzmj { get; set; }

        /// <summary>
        /// An int count.
        /// </summary>
        public int zydcxjjsl { get; set; }

        /// <summary>
        /// 业务范围
        /// </summary>
        public string ywfw { get; set; }

        /// <summary>
        /// A free string.
        /// </summary>
        public string gdcjqyfw { get; set; }

        /// <summary>
        /// A decimal value.
        /// </summary>
        public decimal gdcjqyzmj { get; set; }

        /// <summary>
        /// A decimal value.
        /// </summary>
        public decimal gdcjqyhjrk { get; set; }

        /// <summary>
        /// Created
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Updated
        /// </summary>
        public DateTime? Updated { get; set; }


    }
}
