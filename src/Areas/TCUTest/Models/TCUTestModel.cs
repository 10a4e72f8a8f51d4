/*
 * Holds one TCU test for an archive: the plasma time and three decimal values, Dgc, Ns and Xz,
 * each paired with a result enum. It has a created time and a nullable updated time, plus supply
 * number, registration id, plasma card and ID number. Data only, no logic.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Web;

namespace CALNELIA.Web.Areas.TCUTest.Models
{
    public class TCUTestModel: ModelBase
    {
        public Guid ArchiveId { get; set; }
        public virtual ArchiveModel Archive { get; set; }
        public DateTime PlasmaTime { get; set; }
        public decimal DgcValue { get; set; }
        public TCUItemTesult DgcResult { get; set; }
        public decimal NsValue { get; set; }
        public TCUItemTesult NsResult { get; set; }
        public decimal XzValue { get; set; }
        public TCUItemTesult XzResult { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }

        /**该字段为非数据库表字段**/
        public string SupplyNum { get; set; }
        public Guid? RegistrationId { get; set; }
        public string PlasmaCard { get; set; }
        public string IdNum { get; set; }

    }
}
