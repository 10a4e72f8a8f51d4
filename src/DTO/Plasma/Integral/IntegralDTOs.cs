/*
 * Models a points ledger. Each IntegralDTO is one entry tied to an archive by ArchiveId and,
 * optionally, to a registration. TotalIntegralDTO gathers entries in a list that starts empty
 * rather than null.
 */
using System;
using CALNELIA.Utility.Enum;
using System.Collections.Generic;

namespace CALNELIA.DTO.Plasma.Integral
{
    /// <summary>An entry of a donor's points ledger.</summary>
    public class IntegralDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid? RegistrationId { get; set; }
        public DateTime CreateDate { get; set; }
        public int Times { get; set; }
        public IntegralType IntegralType { get; set; }
        /// <summary>
        /// Decimal, so sums of entries with fractional points add exactly in base ten.
        /// </summary>
        public decimal IntegralMarks { get; set; }
        public string IntergralOperator { get; set; }
        public string IntegralOperatorBranchName { get; set; }
        public DateTime ExpiredDate { get; set; }
        public string Note { get; set; }
        public string ExchangeFlag { get; set; }
        /// <summary>
        /// Nullable, unlike ExpiredDate, so an entry can carry no exchange date at all.
        /// </summary>
        public DateTime? ExchangeDate { get; set; }
        public string ExchangeOperator { get; set; }
        public PersonalInfo.ArchiveDTO Archive { get; set; }
    }

    /// <summary>A donor's ledger.</summary>
    public class TotalIntegralDTO
    {
        public IList<IntegralDTO> Integrals { get; set; } = new List<IntegralDTO>();
    }
}
