using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public interface ISysOptionLogService
    {
        SysOptionLogDto GetLogOptionDto(SysOptionLogTypeEnum logType, bool stampTime = true);
        bool CreateSysOptionLog(SysOptionLogDto dto);
        IList<SysOptionLogDto> GetAllSysOptionLogList(string keyword, DateTime? from, DateTime? to, int offset, int limit, out int total, SysOptionLogTypeEnum? logType = null);
    }

    public class SysOptionLogService : ServiceBase, ISysOptionLogService
    {
        public SysOptionLogService(Guid userId) : base(userId) { }

        /// <summary>
        /// A log entry of the type for the service's user (id and account filled in); the caller sets
        /// LogContent and saves it with CreateSysOptionLog. stampTime: take the time now; otherwise the
        /// entry is stamped when it is saved.
        /// </summary>
        public SysOptionLogDto GetLogOptionDto(SysOptionLogTypeEnum logType, bool stampTime = true)
        {
            string account;
            using (var db = NewContext())
                account = db.Users.Where(u => u.Id == UserId).Select(u => u.UserName).FirstOrDefault();
            return new SysOptionLogDto
            {
                Id = Guid.NewGuid(), LogType = logType, LogContent = string.Empty,
                CreatorUserId = UserId == Guid.Empty ? (Guid?)null : UserId,
                OperatorAccount = account ?? string.Empty,
                LogTime = stampTime ? DateTime.Now : default(DateTime)
            };
        }

        public bool CreateSysOptionLog(SysOptionLogDto dto)
        {
            using (var db = NewContext())
            {
                db.SysOptionLogs.Add(new SysOptionLog
                {
                    Id = dto.Id == Guid.Empty ? Guid.NewGuid() : dto.Id, LogType = dto.LogType, LogContent = dto.LogContent,
                    CreatorUserId = dto.CreatorUserId, OperatorAccount = dto.OperatorAccount,
                    LogTime = dto.LogTime == default(DateTime) ? DateTime.Now : dto.LogTime
                });
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>One page (offset: its index; limit: its rows) of the log, newest first, filtered by type, time span
        /// (to: through that whole day) and a keyword in the content or account; total is the count of all matches.</summary>
        public IList<SysOptionLogDto> GetAllSysOptionLogList(string keyword, DateTime? from, DateTime? to, int offset, int limit, out int total, SysOptionLogTypeEnum? logType = null)
        {
            using (var db = NewContext())
            {
                var query = db.SysOptionLogs.AsQueryable();
                if (logType.HasValue) query = query.Where(l => l.LogType == logType.Value);
                if (from.HasValue && from.Value != default(DateTime)) { var f = from.Value.Date; query = query.Where(l => l.LogTime >= f); }
                if (to.HasValue && to.Value != default(DateTime)) { var t = to.Value.Date.AddDays(1); query = query.Where(l => l.LogTime < t); }
                if (!string.IsNullOrWhiteSpace(keyword))
                    query = query.Where(l => l.LogContent.Contains(keyword) || l.OperatorAccount.Contains(keyword));
                total = query.Count();
                return query.OrderByDescending(l => l.LogTime).Skip(Math.Max(offset, 0) * limit).Take(limit > 0 ? limit : 20).ToList()
                    .Select(l => new SysOptionLogDto
                    {
                        Id = l.Id, LogType = l.LogType, LogContent = l.LogContent, CreatorUserId = l.CreatorUserId,
                        OperatorAccount = l.OperatorAccount, LogTime = l.LogTime
                    }).ToList();
            }
        }
    }
}
