/*
 * Represents one goods item, linked to its goods group and producer, with its name and who created
 * it and when.
 */
using CALNELIA.Web.Models;
using System;
using System.Web;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class GoodsModel : ModelBase
    {
        public GoodsGroupModel GoodsGroup { get; set; }

        public string ProducerId { get; set; }
        public string ProducerName { get; set; }

        public string Name { get; set; }

        public string Creator { get; set; }
        public DateTime Created { get; set; }
    }
}
