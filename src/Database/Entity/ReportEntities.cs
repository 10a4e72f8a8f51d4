using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A search condition of a report: the report's SQL holds ReplaceName, which the search's
    /// value (an expression over Name, or the value itself for Expression) takes the place of.</summary>
    public class ReportCondition
    {
        public Guid Id { get; set; }
        public Guid ReportId { get; set; }
        public ConditionTypeEnum Type { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string ReplaceName { get; set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public OperatorEnum Operator { get; set; }
        public string DefaultValue { get; set; }
        public string DefaultValueName { get; set; }
        public ReportDropDownListDataType? DefaultValueType { get; set; }
        public int Idx { get; set; }
    }
}
