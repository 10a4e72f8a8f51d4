/*
 * Holds a material category's code and name, with creation and update times and the creator's id;
 * the Display attributes supply form labels.
 */
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class CategoryModel : ModelBase
    {
        /// <summary>
        /// 分类编码
        /// </summary>

         [Display(Name = "分类编码")]
         public string Code { get; set; }


        /// <summary>
        /// 分类名字
        /// </summary>

         [Display(Name = "分类名字")]
         public string Name { get; set; }

        public DateTime Created { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
    }
}
