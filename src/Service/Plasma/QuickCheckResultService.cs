using System;
using System.Linq;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IQuickCheckResultService
    {
        QuickCheckResultDto GetCheckResultByArchiveId(Guid archiveId);
    }

    /// <summary>The quick checks (快检) of the donors' samples.</summary>
    public partial class QuickCheckResultService : ServiceBase, IQuickCheckResultService
    {
        public QuickCheckResultService(Guid userId) : base(userId) { }

        /// <summary>The latest quick check of the archive's samples; NoQuickCheckResultException when none.</summary>
        public QuickCheckResultDto GetCheckResultByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return (from q in db.QuickCheckResults
                        join s in db.BloodSamples on q.SampleId equals s.Id
                        where s.Archiveid == archiveId
                        orderby q.Created descending
                        select q).FirstOrDefault().CopyTo(new QuickCheckResultDto()) ?? throw new NoQuickCheckResultException(archiveId.ToString());
        }
    }
}
