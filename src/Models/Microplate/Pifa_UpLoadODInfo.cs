/*
 * Carries one upload as a header object in OD_Data plus a list of per-cell entries in
 * OD_DataDetails, both nested types declared here. The header holds values that apply to the whole
 * run, while each entry holds one cell's row, column and result strings. The properties only get
 * and set, so both stay null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace CALNELIA.Web.Models.Microplate
{
    public class Pifa_UpLoadODInfo : ModelBase
    {
        public Up_OD_Data OD_Data { get; set; }
        public List<Up_OD_DataDetail> OD_DataDetails { get; set; }

        public class Up_OD_Data
        {
            public string Doctor { get; set; }
            public string Auditor { get; set; }
            /// <summary>
            /// This is non-nullable, so an unset value stays DateTime.MinValue; ExpiredDate and
            /// Updated below are nullable instead.
            /// </summary>
            public DateTime CheckDate { get; set; }
            public string MachineName { get; set; }
            public string TestItem { get; set; }
            /// <summary>
            /// These are whole numbers, while the matching per-entry MeasureLenResult and
            /// ReferLenResult values are strings.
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
        public class Up_OD_DataDetail
        {
            public Guid MicroplateDataId { get; set; }
            /// <summary>
            /// Row and column arrive as strings, so nothing here checks their range or format.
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
}
