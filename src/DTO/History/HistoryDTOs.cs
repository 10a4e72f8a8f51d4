/*
 * One change to a table row: which table and row, who changed it and when, and the data before and
 * after, as strings.
 */
using System;

namespace CALNELIA.DTO.History
{
    public class HistoryDTO
    {
        public Guid Id { get; set; }
        public string TableName { get; set; }
        public string TargetId { get; set; }
        public string OperatorName { get; set; }
        public DateTime Created { get; set; }
        public string DataBefore { get; set; }
        public string DataAfter { get; set; }
    }
}
