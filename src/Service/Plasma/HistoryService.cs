using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.History;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IHistoryService
    {
        IList<HistoryDTO> GetHistoryList(Dictionary<string, string> targets, DateTime from, DateTime to, int offset, int limit, out int total);
        HistoryDTO GetHistoryid(Guid id);
    }

    /// <summary>The change history (修改历史) that PowerContext keeps of the archives, registrations, exams, samples, tests,
    /// plasma, payments and migrations.</summary>
    public class HistoryService : ServiceBase, IHistoryService
    {
        public HistoryService(Guid userId) : base(userId) { }

        /// <summary>One page of the entries made from..to of the rows given (table name: row id), newest first.</summary>
        public IList<HistoryDTO> GetHistoryList(Dictionary<string, string> targets, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            var keys = targets.Select(t => t.Key + ":" + t.Value).ToList();
            using (var db = NewContext())
            {
                var q = db.Histories.Where(h => h.Created >= @from && h.Created <= to && keys.Contains(h.TableName + ":" + h.TargetId));
                total = q.Count();
                return q.OrderByDescending(h => h.Created).Skip(offset * limit).Take(limit).ToList().Select(h => h.CopyTo(new HistoryDTO())).ToList();
            }
        }

        /// <summary>The entry; NotFoundException when none.</summary>
        public HistoryDTO GetHistoryid(Guid id)
        {
            using (var db = NewContext())
                return db.Histories.FirstOrDefault(h => h.Id == id).CopyTo(new HistoryDTO()) ?? throw new NotFoundException(id.ToString());
        }
    }
}
