using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public static class LogHelper
    {
        /// <summary>Writes an operation log entry (操作日志) of the user: the title, then the content.</summary>
        public static void Info(Guid userId, string content, string title)
        {
            var service = ServiceManagerFactory.CreateSysOptionLogService(userId);
            var dto = service.GetLogOptionDto(SysOptionLogTypeEnum.WorkRelated);
            dto.LogContent = title + "：" + content;
            service.CreateSysOptionLog(dto);
        }
    }
}
