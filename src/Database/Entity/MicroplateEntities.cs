/*
 * Holds a microplate reader's uploaded run. MicroplateData carries the plate-level settings and
 * reagent details, and MicroplateDataDetail holds one row per well, linked back by
 * MicroplateDataId. Most values are kept as strings, including the contrasts, CutOff and each
 * well's readings and Result, so any numeric comparison needs parsing first.
 */
using System;

namespace CALNELIA.Database.Entity
{
    /// <summary>A microplate reader's run (酶标板) as the lab client uploads it: one plate (BoardNum) and test item.</summary>
    public class MicroplateData
    {
        public Guid Id { get; set; }
        public string Doctor { get; set; }
        public string Auditor { get; set; }
        public DateTime CheckDate { get; set; }
        public string MachineName { get; set; }
        public string TestItem { get; set; }
        /// <summary>
        /// MeasureLen and ReferLen are the only int settings of the run. Each well's matching
        /// readings are MeasureLenResult and ReferLenResult.
        /// </summary>
        public int MeasureLen { get; set; }
        public int ReferLen { get; set; }
        public string ItemType { get; set; }
        public string Temperature { get; set; }
        public string BlankContrast { get; set; }
        public string NegativeContrast { get; set; }
        public string PositiveContrast { get; set; }
        public string PositiveMath { get; set; }
        public string CutOff { get; set; }
        public string GrayRange { get; set; }
        public string Humidity { get; set; }
        public string ReagentBatch { get; set; }
        public string ReagentProducer { get; set; }
        public string BoardNum { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    /// <summary>A well of a microplate run.</summary>
    public class MicroplateDataDetail
    {
        public Guid Id { get; set; }
        public Guid MicroplateDataId { get; set; }
        /// <summary>
        /// Column and row are strings, so ordering wells by them sorts as text: "10" comes before
        /// "2".
        /// </summary>
        public string ColNum { get; set; }
        public string RowNum { get; set; }
        public string Title { get; set; }
        public string MeasureLenResult { get; set; }
        public string ReferLenResult { get; set; }
        public string Result { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }
}
