/*
 * Holds the options a list page posts back and the switches that shape its query form: a time
 * range, criteria and filter values, paging counters, and Show* flags with titles and placeholders
 * that decide which inputs appear. A new model queries today, 20 rows a page, with the keyword
 * box, time range and read-card button shown and every other input hidden. Derived query models
 * change these defaults in their constructors, as SupplySnQueryModel does for the supply-number
 * box.
 */
using System;

namespace CALNELIA.Web.Models
{
    /// <summary>
    /// Query options shared by the list pages: a time range, a criteria text, paging
    /// (Offset/Limit, Total set by the controller) and the Show* switches the shared query form reads.
    /// </summary>
    public class BaseQueryModel
    {
        public DateTime From { get; set; } = DateTime.Today;
        /// <summary>
        /// Today's midnight plus one day minus one second gives 23:59:59 today, so the default
        /// From..To range covers the whole current day with both ends included.
        /// </summary>
        public DateTime To { get; set; } = DateTime.Today.AddDays(1).AddSeconds(-1);
        public int Offset { get; set; }
        /// <summary>
        /// Twenty rows a page unless the caller sets Limit; Total starts at 0 until the controller
        /// fills it.
        /// </summary>
        public int Limit { get; set; } = 20;
        public int Total { get; set; }

        public string Crteria { get; set; }
        public string nCrteria { get; set; }
        public string Keyword { get; set; }
        public string Station { get; set; }
        public string SupplyNum { get; set; }
        public string SupplySn { get; set; }
        public string CardSn { get; set; }
        public bool? IsPaied { get; set; }
        public int faceType { get; set; }
        public int? PlasmaStatusValue { get; set; }
        public int? ArchiveStatusValue { get; set; }
        public int? AreaTypeValue { get; set; }
        public int? PlasmaTypeValue { get; set; }
        public int? OrderCoditionValue { get; set; }
        public DateTime? BeginArchiveStatusModifiedQuery { get; set; }
        public DateTime? EndArchiveStatusModifiedQuery { get; set; }

        /// <summary>
        /// The keyword box is on with a generic title and placeholder; subclasses such as
        /// BloodSampleReceiveQueryModel replace the title and placeholder in their constructors.
        /// </summary>
        public bool ShowCrteria { get; set; } = true;
        public string CrteriaTitle { get; set; } = "关键字";
        public string CrteriaPlaceHolder { get; set; } = "关键字";
        /// <summary>
        /// The second criteria box is off by default and has no title or placeholder until a caller
        /// or subclass sets them.
        /// </summary>
        public bool ShownCrteria { get; set; }
        public string nCrteriaTitle { get; set; }
        public string nCrteriaPlaceHolder { get; set; }
        public bool ShowTime { get; set; } = true;
        public string TimeTitle { get; set; } = "时间";
        public bool ShowTimeStamp { get; set; }
        public bool ShowStation { get; set; }
        public bool ShowReadCardButton { get; set; } = true;
        public bool ShowSupplyNum { get; set; }
        public bool ShowIsPaied { get; set; }
        public bool showFaceType { get; set; }
        public bool ShowSampleType { get; set; }
        public bool ShowCardStatus { get; set; }
        public bool ShowBrowseExamInfo { get; set; }
        public bool ShowPlasmaType { get; set; }
        public bool ShowPlasmaStatus { get; set; }
        public bool ShowPlasmaStatusInApply { get; set; }
        public bool ShowArchiveStatus { get; set; }
        public bool ShowArchiveStatusInApply { get; set; }
        public bool ShowArchiveStatusQueryInModifiedView { get; set; }
        public bool ShowAreaType { get; set; }
        public bool ShowOrderCodition { get; set; }
        public bool ShowLatestExamInfo { get; set; }

        /// <summary>Enum types whose members fill the matching drop-down lists of the query form.</summary>
        public Type PlasmaStatusEnumType { get; set; }
        public Type ArchiveStatusEnumType { get; set; }
        public Type AreaEnumType { get; set; }
        public Type OrderCoditionEnumType { get; set; }
    }

    /// <summary>A query by supply (serial) number.</summary>
    public class SupplySnQueryModel : BaseQueryModel
    {
        public SupplySnQueryModel()
        {
            // Runs after the property initializers of BaseQueryModel, so only this switch changes
            // and all other defaults stay as declared.
            ShowSupplyNum = true;
        }
    }
}
