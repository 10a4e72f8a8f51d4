/*
 * View model for one vaccine definition, with its numeric type and display name, price, times and
 * audit fields.
 */
using System;
using System.Web;

namespace CALNELIA.Web.Areas.Vaccine.Models
{
    public class VaccineModel
    {
        public Guid Id { get; set; }

        /// <summary>
        /// A numeric code, shown to users through TypeName.
        /// </summary>
        public int Type { get; set; }

        public string TypeName { get; set; }

        public float Price { get; set; }

        public string Name { get; set; }

        public int Times { get; set; }

        public string Remark { get; set; }

        public DateTime Updated { get; set; }

        public Guid CreatorId { get; set; }

        public Guid? UpdaterId { get; set; }
    }
}
