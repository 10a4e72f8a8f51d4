/*
 * Collects the identifiers a lookup can start from and reports which of them are usable. IdNum,
 * PlasmaCard and ArchiveCode turn null into an empty string and trim on set, while CardSn and
 * SupplyNum keep exactly what they are given.
 */
using System.Web.WebPages;
using Microsoft.Ajax.Utilities;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class IdsModel
    {
        private string IdNumStr { get; set; }
        private string PlasmaCardStr { get; set; }
        public string CardSn { get; set; }
        public string SupplyNum { get; set; }
        public string ArchiveCodeStr { get; set; }


        public string IdNum
        {
            get => IdNumStr;
            // Until the property is first set, the getter returns null rather than an empty
            // string.
            set => IdNumStr = (value ?? "").Trim();
        }


        public string PlasmaCard
        {
            get => PlasmaCardStr;
            set => PlasmaCardStr = (value ?? "").Trim();
        }

        public string ArchiveCode
        {
            get => ArchiveCodeStr;
            // ArchiveCodeStr is public, so writing it directly skips this trim.
            set => ArchiveCodeStr = (value ?? "").Trim();
        }

        /// <summary>
        /// True when any of IdNum, PlasmaCard, SupplyNum or ArchiveCode is non-empty. For example,
        /// only ArchiveCode "A1" set gives true, and all four empty gives false. SupplyNum is
        /// untrimmed, so a lone space counts as a value.
        /// </summary>
        public bool Valid => !(IdNum.IsEmpty() && PlasmaCard.IsEmpty() && SupplyNum.IsEmpty()) || !ArchiveCode.IsEmpty();

        /// <summary>
        /// Needs a non-blank IdNum or a non-blank SupplyNum; PlasmaCard or ArchiveCode alone does
        /// not satisfy it.
        /// </summary>
        public bool ValidId => !(IdNum.IsEmpty() || IdNum.IsNullOrWhiteSpace()) || !SupplyNum.IsNullOrWhiteSpace();

        public bool ReturnToIntradayPlysicalExam { get; set; } = false;

        public bool ValidPlasma => !PlasmaCard.IsEmpty() && !PlasmaCard.IsNullOrWhiteSpace();
    }
}
