/*
 * Holds an archive record for the registration area, with the holder's identity details in a
 * nested PersonalInfoModel and counters, status enums, dates and maintainers on the archive
 * itself. It also carries boolean view flags with preset defaults: ShowReadId, ShowReadIc,
 * ShowReturn and HistoryBack start true, and ShowReadSupplyNum and ShowReadArchiveCode start
 * false. Trim() normalises typed-in text in place, both inside PersonalInfo and on the archive's
 * own fields.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class ArchiveModel : ModelBase
    {
        public string ArchiveCode { get; set; }

        /// <summary>
        /// Created eagerly so PersonalInfo and Trim() can be reached on a fresh model without a
        /// null check; assigning null here makes Trim() throw.
        /// </summary>
        public PersonalInfoModel PersonalInfo { get; set; } = new PersonalInfoModel();

        public string PlasmaCard { get; set; }

        public string CardSn { get; set; }

        public BloodTypeEnum? BloodType { get; set; }

        public AreaTypeEnum AreaType { get; set; }

        public string Job { get; set; }

       
        public string Phone { get; set; }

        public string MobilePhone { get; set; }

        public int PlasmaType { get; set; }

        public bool IsRegular { get; set; } = false;

        public int Times { get; set; } = 0;

        public int PreTimes { get; set; } = 0;

        public DateTime Created { get; set; }

        public DateTime DateCollected { get; set; }

        public string Creator { get; set; }

        public string Maintainer { get; set; }

        public string SecondMaintainer { get; set; }

        public ArchiveStatusEnum ArchiveStatus { get; set; }

        public PlasmaStatusEnum PlasmaStatus { get; set; }

        public DateTime Updated { get; set; }

        public DateTime? PreLastCollectDate { get; set; }

        public Guid? CurrentBloodTestId { get; set; }

        public string Remark { get; set; }

        public int TemplatePlasmaType { get; set; }
        public int PlasmaTypeTestCount { get; set; }

        public string ReactionBelongRangeRegion { get; set; }
        public decimal TransportFee { get; set; }
        public int Biometric { get; set; }
        public CardStatusEnum CardStatus { get; set; }
        public string ImageBase64 { get; set; }
        public double? Score { get; set; }

        #region 查询id用

        /// <summary>
        /// 姓名
        /// </summary>
        public string AssociatedName { get; set; }
        /// <summary>
        /// 身份证号码
        /// </summary>
        public string IDNum { get; set; }
        #endregion

        public bool ShowReadId { get; set; } = true;

        public bool ShowReadIc { get; set; } = true;

        public bool HistoryBack { get; set; } = true;

        public bool ShowReadSupplyNum { get; set; } = false;

        public bool ShowReadArchiveCode { get; set; } = false;

        public bool ShowReturn { get; set; } = true;

        /// <summary>
        /// Name and IDNum are trimmed without a null check, so both must be set before calling.
        /// Every other field goes through ?. and stays null if it was null. Fields not listed, such
        /// as ArchiveCode, PlasmaCard and CardSn, are left untouched.
        /// </summary>
        public void Trim()
        {
            PersonalInfo.Name = PersonalInfo.Name.Trim();
            PersonalInfo.IDNum = PersonalInfo.IDNum.Trim();
            PersonalInfo.County = PersonalInfo.County?.Trim();
            PersonalInfo.IDAddress = PersonalInfo.IDAddress?.Trim();
            PersonalInfo.Zipcode = PersonalInfo.Zipcode?.Trim();

            Job = Job?.Trim();
            Maintainer = Maintainer?.Trim();
            SecondMaintainer = SecondMaintainer?.Trim();
            Phone = Phone?.Trim();
            MobilePhone = MobilePhone?.Trim();

            Remark = Remark?.Trim();
        }
    }
}
