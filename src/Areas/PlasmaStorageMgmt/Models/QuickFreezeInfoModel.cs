/*
 * Holds a quick-freeze record tied to a registration, with in and out timestamps and audit fields,
 * and derives a display string for minutes spent frozen from those timestamps.
 */
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Web;

namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Models
{
    public class QuickFreezeInfoModel : ModelBase
    {
        public Guid CreatorId { get; set; }

        public Guid? UpdaterId { get; set; }

        public Guid RegistationId { get; set; }

        public DateTime QuickFreezeIn { get; set; }

        public DateTime? QuickFreezeOut { get; set; }

        public DateTime Created { get; set; }

        public Guid? QuickFreezeOutId { get; set; }

       public DateTime? Updated { get; set; }

        public string SupplyNum { get; set; }
        public RegistrationModel Registration { get; set; }

        public string QuickFreezeTime
        {
            get
            {
                if (!QuickFreezeOut.HasValue)
                {
                    // With no out time there is no elapsed time, so a fixed text is returned
                    // instead of a number.
                    return "未速冻出库";
                }
                else
                {
                    // Duration makes the span positive even if out precedes in; for example, in at
                    // 10:00 and out at 11:30:30 gives 90.5 minutes, shown as "90.50".
                    var timespan = Convert.ToDateTime(QuickFreezeOut).Subtract(QuickFreezeIn).Duration();
                    return Convert.ToSingle(timespan.TotalMinutes).ToString("F2");
                }
            }
        }
    }
}
