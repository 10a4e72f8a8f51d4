/*
 * Holds the system-level DTOs: a base with a Guid Id, settings, configuration rows, reports and
 * their query conditions, a service's success message, operation log entries and physical-exam
 * limits. DbInitializer seeds the entities behind the settings, configurations, reports and
 * conditions.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO
{
    public class DTOBase
    {
        public Guid Id { get; set; }
    }

    public class SettingDTO
    {
        public short Id { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public SettingTypeEnum Type { get; set; }
        /// <summary>
        /// Every setting keeps its value as text: DbInitializer writes numbers such as "30" with
        /// Type String and switches as "false" with Type Bool.
        /// </summary>
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class ConfigurationDTO
    {
        public int Id { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// Value can hold SQL, as in the seeded DashboardReport rows whose Value is a COUNT query,
        /// or a plain option equal to Text.
        /// </summary>
        public string Value { get; set; }
        public string Text { get; set; }
        public int Order { get; set; }
    }

    public class ReportDTO
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public int SortIndex { get; set; }
    }

    public class ConditionDTO
    {
        public Guid Id { get; set; }
        public Guid ReportId { get; set; }
        public ConditionTypeEnum Type { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Name is the column and ReplaceName is the placeholder in the report SQL; the seeded
        /// archive report pairs a.Created with {from} and {to}, and p.Name with {name}, at Idx 1 to
        /// 3.
        /// </summary>
        public string ReplaceName { get; set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public OperatorEnum Operator { get; set; }
        public string DefaultValue { get; set; }
        public string DefaultValueName { get; set; }
        public ReportDropDownListDataType? DefaultValueType { get; set; }
        public int Idx { get; set; }
    }

    /// <summary>What a service did: whether it succeeded and the message a page shows.</summary>
    public class MessageDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}

namespace CALNELIA.DTO.Plasma.SysOptionLog
{
    public class SysOptionLogDto
    {
        public Guid Id { get; set; }
        public SysOptionLogTypeEnum LogType { get; set; }
        public string LogContent { get; set; }
        public Guid? CreatorUserId { get; set; }
        public string OperatorAccount { get; set; }
        public DateTime LogTime { get; set; }
    }
}

namespace CALNELIA.DTO.Plasma.PhysicalInfo
{
    public class PhysicalExamLimitDTO
    {
        public Guid Id { get; set; }
        public PhysicalExamLimitEnum ItemName { get; set; }
        public GenderEnum Gender { get; set; }
        /// <summary>
        /// Ages are in months, so 18 years is MinAgeMonth 216.
        /// </summary>
        public int MinAgeMonth { get; set; }
        public int MaxAgeMonth { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public PhysicalExamConclusitonEnum ContrelFlag { get; set; }
        public PhysicalExamConclusitonEnum OverContrelFlag { get; set; }
        public DateTime Updated { get; set; }
    }
}
