/*
 * Derives a donor's point summary from a single list of integral records: which records are
 * available, used or expired, and the sums for each category. Every property is computed again
 * from Integrals each time it is read, against the current clock. Integrals must therefore be set
 * before any other property is read. For example, an unexpired +100 record and an unexpired -30
 * record, both without an exchange flag, give AvailableMarks 70 and UseddMarks -30.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using System.Collections.Generic;
using System.Linq;

namespace CALNELIA.Web.Areas.Payment.Models
{
    public class TotalIntegralModel
    {
        public ArchiveModel Archive
        {
            get
            {
                // The archive is taken from the first record. With no records, an empty
                // ArchiveModel is returned.
                var integral = this.Integrals.FirstOrDefault();
                if (integral == null)
                {
                    return new ArchiveModel();
                }
                return integral.Archive;
            }
        }

        public IList<IntegralModel> Integrals { get; set; }

        public IList<IntegralModel> AvailableIntegrals
        {
            // Available means the record expires after now and has a blank exchange flag. Negative
            // records are included, so the sums are net of deductions.
            get { return this.Integrals.Where(d => d.ExpiredDate > System.DateTime.Now && string.IsNullOrWhiteSpace(d.ExchangeFlag)).ToList(); }
        }

        public IList<IntegralModel> UsedIntegrals
        {
            // Used means the marks are negative, excluding AdjustmentExpired deductions. A record
            // can be in both this list and AvailableIntegrals.
            get { return this.Integrals.Where(d => d.IntegralMarks < 0 && d.IntegralType != IntegralType.AdjustmentExpired).ToList(); }
        }

        public IList<IntegralModel> ExpiredIntegrals
        {
            // A record whose ExpiredDate equals now exactly falls in neither the available list
            // nor the expired list.
            get { return this.Integrals.Where(d => d.ExpiredDate < System.DateTime.Now && string.IsNullOrWhiteSpace(d.ExchangeFlag)).ToList(); }
        }

        //----总分----
        public decimal AvailableMarks
        {
            get { return this.AvailableIntegrals.Sum(d => d.IntegralMarks); }
        }

        //------------分数项-------------
        public decimal NormalMarks
        {
            // Each category sum adds the base type and its matching Adjustment type, counting
            // available records only.
            get { return this.AvailableIntegrals.Where(d => d.IntegralType == IntegralType.Normal || d.IntegralType == IntegralType.AdjustmentNormal).Sum(d => d.IntegralMarks); }
        }

        public decimal BirthDayMarks
        {
            get { return this.AvailableIntegrals.Where(d => d.IntegralType == IntegralType.BirthDay || d.IntegralType == IntegralType.AdjustmentBirthDay).Sum(d => d.IntegralMarks); }
        }

        public decimal RecommandMarks
        {
            get { return this.AvailableIntegrals.Where(d => d.IntegralType == IntegralType.Recommand || d.IntegralType == IntegralType.AdjustmentRecommand).Sum(d => d.IntegralMarks); }
        }

        public decimal ComfortMarks
        {
            get { return this.AvailableIntegrals.Where(d => d.IntegralType == IntegralType.Comfort || d.IntegralType == IntegralType.AdjustmentComfort).Sum(d => d.IntegralMarks); }
        }

        public decimal ExpiredMarks
        {
            get { return this.ExpiredIntegrals.Sum(d => d.IntegralMarks); }
        }

        public decimal UseddMarks
        {
            get { return this.UsedIntegrals.Sum(d => d.IntegralMarks); }
        }
    }
}
