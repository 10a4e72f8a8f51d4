/*
 * Money-side records of a donor: one Payment per registration, points-ledger entries (Integral)
 * per archive, and award rules (AwardVindicate). Fees and points are decimal, so a sum such as 0.1
 * + 0.2 comes out exactly 0.3, unlike float.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>The payment of a registration's plasma, one a registration.</summary>
    public class Payment
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public decimal LostIncome { get; set; }
        public decimal TransportFee { get; set; }
        public decimal Awarded { get; set; }
        public decimal Awarded2 { get; set; }
        public decimal VaccineSubvention { get; set; }
        public decimal ExtendFee1 { get; set; }
        public decimal ExtendFee2 { get; set; }
        public decimal ExtendFee3 { get; set; }
        /// <summary>
        /// TotalFee is stored, not computed. Nothing here sums the fee fields above into it, so
        /// code that changes a fee has to write TotalFee as well.
        /// </summary>
        public decimal TotalFee { get; set; }
        public bool IsOnlinePaid { get; set; }
        public string Payer { get; set; }
        public string Dept { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>An entry of a donor's points ledger; ExchangeFlag marks points spent (and the spending entries).</summary>
    public class Integral
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// RegistrationId is nullable, so a points entry can exist with no registration behind it.
        /// </summary>
        public Guid? RegistrationId { get; set; }
        public DateTime CreateDate { get; set; }
        public int Times { get; set; }
        public IntegralType IntegralType { get; set; }
        public decimal IntegralMarks { get; set; }
        public string IntergralOperator { get; set; }
        public string IntegralOperatorBranchName { get; set; }
        public DateTime ExpiredDate { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// ExchangeFlag is a string, with ExchangeDate nullable and ExchangeOperator text beside
        /// it. An entry that has not been exchanged can leave all three unset.
        /// </summary>
        public string ExchangeFlag { get; set; }
        public DateTime? ExchangeDate { get; set; }
        public string ExchangeOperator { get; set; }
    }

    /// <summary>An award rule (see AwardVindicateDTO).</summary>
    public class AwardVindicate
    {
        public Guid Id { get; set; }
        public int ArchiveCreatedYears { get; set; }
        public int AwardYears { get; set; }
        public int AwardTimes { get; set; }
        public decimal AwardFee { get; set; }
        public decimal VindicateFee { get; set; }
        public bool Status { get; set; }
        public Guid CreatorId { get; set; }
        /// <summary>
        /// UpdaterId is nullable, while CreatorId is required.
        /// </summary>
        public Guid? UpdaterId { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }
}
