/*
 * Defines the response record for handling an unqualified archive. It holds the status to change
 * to, the situation, lab investigation and quality check choices, review and creator data, and the
 * linked archive. PlasmaHandleDetails holds PlasmaHandleList rows, each pointing back to the
 * response and archive by id.
 */
using CALNELIA.Utility;
using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.Collecting.Models
{
    public class UnqualifiedArchiveHandleResponseModel : CALNELIA.Web.Models.ModelBase
    {
        public Guid ArchiveId { get; set; }
        public string UnqualifiedArchiveReason { get; set; }
        public DateTime UnqualifiedResponseDate { get; set; }
        public Utility.Enum.PlasmaStatusEnum ChangeToStatus { get; set; }
        public Utility.Enum.UnqualifiedArchiveSituationEnum UnqualifiedArchiveSituation { get; set; }
        public Utility.Enum.LaboratoryInvestigationEnum LaboratoryInvestigation { get; set; }
        public Utility.Enum.QualityCheckEnum QualityCheck { get; set; }
        public string HandleMode { get; set; }
        public DateTime HandleDate { get; set; }
        public DateTime ResponseDate { get; set; }
        public string ReviewUser { get; set; }
        public CALNELIA.Web.Areas.Regist.Models.ArchiveModel Archive { get; set; }
        public List<PlasmaHandleList> PlasmaHandleDetails { get; set; }
        public string Creator { get; set; }
        public Guid CreatorId { get; set; }
    }

    public class PlasmaHandleList
    {
        public Guid ResponseId { get; set; }
        public Guid PlasmaId { get; set; }
        public string SupplySn { get; set; }
        /// <summary>
        /// DateCollected is a string here, unlike the DateTime on PlasmaModel, so any formatting
        /// happens before it is assigned.
        /// </summary>
        public string DateCollected { get; set; }
        public string UnqualifiedPlasmaReason { get; set; }

        /// <summary>
        /// HavePlasms, IsMe and IsHandle are ints that default to 0 rather than bools.
        /// </summary>
        public int HavePlasms { get; set; } = 0;

        public int IsMe { get; set; } = 0;

        public int IsHandle { get; set; } = 0;

        public Guid UnqualifiedArchiveId { get; set; }
    }
}
