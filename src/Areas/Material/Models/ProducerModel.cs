/*
 * Describes a producer of materials with its contact details and a remark, plus timestamps. The
 * Display attributes give the labels used in forms and lists.
 */
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class ProducerModel : ModelBase
    {
        /// <summary>
        /// 生产厂商编码
        /// </summary>

        [Display(Name = "生产厂商编码")]
        public string Code { get; set; }


        /// <summary>
        /// 生产厂商名
        /// </summary>

        [Display(Name = "生产厂商名")]
        public string Name { get; set; }


        /// <summary>
        /// 地址
        /// </summary>

        [Display(Name = "地址")]
        public string Address { get; set; }


        /// <summary>
        /// 联系电话
        /// </summary>

        [Display(Name = "联系电话")]
        public string Phone { get; set; }


        /// <summary>
        /// 备注
        /// </summary>
        
        [Display(Name = "备注")]
        public string Remark { get; set; }

        /// <summary>
        /// Created and Updated carry no Display attribute, so label helpers fall back to the
        /// property name.
        /// </summary>
        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }
    }
}
