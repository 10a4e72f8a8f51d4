/*
 * Describes one stock entry of goods held in a repository. It records batch, float price and
 * quantity with a unit, production and expiry dates, department, remark and update time. Both the
 * goods and repository ids are carried along with their display names, the producer and the
 * category name.
 */
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class InventoryModel : ModelBase
    {
        public string Batch { get; set; }

        public float Price { get; set; }
        public float Quantity { get; set; }
        public string Unit { get; set; }

        public DateTime ProducedDate { get; set; }
        public DateTime ExpiredDate { get; set; }

        public string Dept { get; set; }
        public string Remark { get; set; }

        public DateTime Update { get; set; }

        public string GoodsName { get; set; }

        public string Producer { get; set; }

        public string RepositoryName { get; set; }

        public Guid GoodsId { get; set; }

        public Guid RepositoryId { get; set; }

        public string CategoryName { get; set; }
    }
}
