using System;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.ArchiveInfo.Models
{
    /// <summary>档案查询：ID number or plasma card, an archive id, a sample or supply number, and the history's period.</summary>
    public class ArchiveInfoQueryModel : IdsModel
    {
        public Guid Id { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public string SampleNumOrSupplyNum { get; set; }
    }
}
