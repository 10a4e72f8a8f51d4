/*
 * Models a medical record for an archive and registration, with its sub-question answers, print
 * details, expiry and score. IsNotExpired and Status are computed from StatusEnum and ExpireDate
 * rather than stored, so setting those two inputs is enough to drive them.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class MedicalRecordModel
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid RegistrationId { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string PermittedDoctor { get; set; }
        public PhysicalExamResultEnum Result { get; set; }
        public DateTime? PrintDate { get; set; }
        public string PrintOperator { get; set; }
        public string CreatedOrgName { get; set; }
        public string ImageUrl { get; set; }
        public DateTime ExpireDate { get; set; }
        /// <summary>
        /// Checks in order: a StatusEnum of 作废 gives 已失效 whatever the date; otherwise a current
        /// local time after ExpireDate gives 已过期; else 未过期. Example: with ExpireDate at noon and a
        /// status other than 作废, a read at 12:00:01 gives 已过期, while a read exactly at noon gives
        /// 未过期 because the test is strictly greater.
        /// </summary>
        public ExpiredOrNotEnum IsNotExpired
        {
            get
            {
                if (StatusEnum == AvailableOrNotEnum.作废)
                    return ExpiredOrNotEnum.已失效;
                else if (DateTime.Now > ExpireDate)
                    return ExpiredOrNotEnum.已过期;
                else
                    return ExpiredOrNotEnum.未过期;
            }
        }

        /// <summary>
        /// Text from the ToDescription extension on StatusEnum; there is no setter, so a bound
        /// value for Status is not stored.
        /// </summary>
        public string Status => StatusEnum.ToDescription();
        public AvailableOrNotEnum StatusEnum { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
        public bool IsCreating { get; set; }
        public string BranchCode { get; set; }
        public bool Used { get; set; }
        public ArchiveModel Archive { get; set; }
        /// <summary>
        /// Not initialized, so it is null until assigned.
        /// </summary>
        public IList<SubMedicalRecordModel> SubMedicalRecords { get; set; }
        public string Accendant { get; set; }
        public double? Score { get; set; }
        public string ImageBase64 { get; set; }

        public string IDNum { get; set; }

        public bool CanModify { get; set; } = false;
    }
}
