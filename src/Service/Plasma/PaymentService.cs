using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IPaymentService
    {
        IList<PaymentDTO> GetAllPaymentList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string station, string supplySn);
        PaymentDTO GetPayment(Guid registrationId);
        PaymentDTO GetPaymentById(Guid id);
        decimal GetTransportFee(Guid registrationId);
        decimal GetLostIncome(string idNum, string supplyNum);
        decimal GetExtendFee1(string idNum, string supplyNum);
        decimal GetExtendFee2(string idNum, string supplyNum);
        decimal GetExtendFee3(string idNum, string supplyNum);
        AwardDTO GetAwarded(LastTwoPlasmaRecordDTO plasmas, int count, DateTime archiveCreated, string supplyNum);
        decimal GetAwardedOfThisYear(string idNum, string supplyNum);
        decimal GetVaccineSubvention(string idNum, string supplyNum);
        bool CreatePayment(PaymentDTO dto, string deptCode);
        bool UpdatePayment(PaymentDTO dto, string deptCode);
    }

    /// <summary>
    /// The donors' payments, one a registration. The fees of a new payment: the registration's transport fee; the
    /// standards (settings LostIncome, ExtendFee1..3, VaccineSubvention, created at 0 on first use) for a collected bag;
    /// the award rules (AwardVindicateService) for the bag's count in the year, with their subsidy a 500 ml; and what
    /// the donor is still owed this year (the awards of the rules reached before and the subvention of the year's
    /// vaccinations, less what the year's other payments paid of them).
    /// </summary>
    public class PaymentService : ServiceBase, IPaymentService
    {
        public PaymentService(Guid userId) : base(userId) { }

        private static PaymentDTO ToDto(PowerContext db, Payment p)
        {
            var dto = p.CopyTo(new PaymentDTO());
            var r = db.Registrations.First(e => e.Id == p.RegistrationId);
            dto.RegistrationDto = RegistrationService.ToDto(r, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == r.ArchiveId));
            var dates = OfYear(db, r.ArchiveId, r.DateCollected.Year).Select(e => e.Item2.DateCollected).ToList();
            dto.Count = dates.Count;
            dto.FindIndex = dates.Count(d => d < r.DateCollected);
            return dto;
        }

        /// <summary>The archive's payments of the year (by registration date) with their registrations.</summary>
        private static IList<Tuple<Payment, Registration>> OfYear(PowerContext db, Guid archiveId, int year)
        {
            var from = new DateTime(year, 1, 1);
            var to = from.AddYears(1);
            return (from p in db.Payments
                    join r in db.Registrations on p.RegistrationId equals r.Id
                    where r.ArchiveId == archiveId && r.DateCollected >= @from && r.DateCollected < to
                    select new { p, r }).ToList().Select(e => Tuple.Create(e.p, e.r)).ToList();
        }

        /// <summary>One page of the payments made from..to of the matching archives (of the supply number when given), newest first.</summary>
        public IList<PaymentDTO> GetAllPaymentList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string station, string supplySn)
        {
            using (var db = NewContext())
            {
                var q = from p in db.Payments
                        join r in db.Registrations on p.RegistrationId equals r.Id
                        join a in ArchiveService.Search(db, crteria, null, station) on r.ArchiveId equals a.Id
                        where p.Created >= @from && p.Created <= to
                        select new { p, r, a, a.PersonalInfo };
                var sn = supplySn?.Trim();
                if (!string.IsNullOrEmpty(sn)) q = q.Where(e => e.r.SupplyNum == sn);
                total = q.Count();
                return q.OrderByDescending(e => e.p.Created).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.p.CopyTo(new PaymentDTO());
                    dto.RegistrationDto = RegistrationService.ToDto(e.r, e.a);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The registration's payment; NotFoundException when it has none.</summary>
        public PaymentDTO GetPayment(Guid registrationId)
        {
            using (var db = NewContext())
                return ToDto(db, db.Payments.FirstOrDefault(p => p.RegistrationId == registrationId) ?? throw new NotFoundException("payment " + registrationId));
        }

        public PaymentDTO GetPaymentById(Guid id)
        {
            using (var db = NewContext())
                return ToDto(db, db.Payments.FirstOrDefault(p => p.Id == id) ?? throw new NotFoundException("payment " + id));
        }

        public decimal GetTransportFee(Guid registrationId)
        {
            using (var db = NewContext())
                return db.Registrations.Where(r => r.Id == registrationId).Select(r => r.TransportFee).FirstOrDefault();
        }

        /// <summary>The setting of a fee standard, created at 0 when it has no row yet.</summary>
        private decimal Standard(string key, string title)
        {
            decimal value;
            var text = ServiceManagerFactory.CreateSettingService(UserId).GetStringValue(key, new SettingDTO
            {
                Key = key, Value = "0", Type = SettingTypeEnum.String, Title = title, Description = title + "（元）"
            });
            return decimal.TryParse(text.Trim(), out value) ? value : 0;
        }

        /// <summary>The bag (not deleted) of the supply number given by the donor of the ID number; null when there is none.</summary>
        private static Database.Entity.Plasma Bag(PowerContext db, string idNum, string supplyNum) =>
            (from p in db.Plasmas
             join a in db.Archives on p.ArchiveId equals a.Id
             where p.SupplySn == supplyNum && !p.Deleted && a.PersonalInfo.IDNum == idNum
             select p).FirstOrDefault();

        private decimal ForBag(string idNum, string supplyNum, string key, string title)
        {
            using (var db = NewContext())
                return Bag(db, idNum, supplyNum) == null ? 0 : Standard(key, title);
        }

        public decimal GetLostIncome(string idNum, string supplyNum) => ForBag(idNum, supplyNum, "LostIncome", "误工补助标准");

        /// <summary>An extend fee is paid when the configuration group ExtendItem names it (its text is the field's title).</summary>
        private decimal ExtendFee(string idNum, string supplyNum, string item)
        {
            var named = ServiceManagerFactory.CreateConfigurationService(UserId).GetConfiguratuinByGroup(ConfigurationGroupEnum.ExtendItem.ToString()).Any(c => c.Value == item);
            return named ? ForBag(idNum, supplyNum, item, "扩展项补助标准 " + item) : 0;
        }

        public decimal GetExtendFee1(string idNum, string supplyNum) => ExtendFee(idNum, supplyNum, "ExtendFee1");
        public decimal GetExtendFee2(string idNum, string supplyNum) => ExtendFee(idNum, supplyNum, "ExtendFee2");
        public decimal GetExtendFee3(string idNum, string supplyNum) => ExtendFee(idNum, supplyNum, "ExtendFee3");

        /// <summary>The award of the rule for the bag as the count-th of its year, and the rule's subsidy for its volume (a 500 ml).</summary>
        public AwardDTO GetAwarded(LastTwoPlasmaRecordDTO plasmas, int count, DateTime archiveCreated, string supplyNum)
        {
            var bag = plasmas?.CurrentPlasma ?? ServiceManagerFactory.CreatePlasmaService(UserId).GetPlasma(supplyNum);
            try
            {
                var rule = ServiceManagerFactory.CreateAwardVindicateService(UserId).GetAwardVindicate(count, archiveCreated.Year, bag.DateCollected.Year);
                return new AwardDTO { Award = rule.AwardFee, AdditionalAwardDraveLia = Math.Round(rule.VindicateFee * (decimal)bag.CollectedVolume / 500, 2) };
            }
            catch (NoAwardVindicateException)
            {
                return new AwardDTO();
            }
        }

        /// <summary>
        /// What the donor is owed this year (the year of the supply number's registration) and was not paid: due (from the
        /// archive and the year's bags other than the supply number's) less what the year's other payments paid (paid).
        /// </summary>
        private decimal Owed(string idNum, string supplyNum, Func<PowerContext, Archive, int, IList<Database.Entity.Plasma>, decimal> due, Func<Payment, decimal> paid)
        {
            using (var db = NewContext())
            {
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.PersonalInfo.IDNum == idNum);
                if (archive == null) return 0;
                var registration = db.Registrations.FirstOrDefault(r => r.SupplyNum == supplyNum);
                var year = registration?.DateCollected.Year ?? DateTime.Today.Year;
                var from = new DateTime(year, 1, 1);
                var to = from.AddYears(1);
                var before = registration == null ? to : registration.DateCollected;
                var bags = db.Plasmas.Where(p => p.ArchiveId == archive.Id && !p.Deleted && p.SupplySn != supplyNum && p.DateCollected >= @from && p.DateCollected < before).ToList();
                var paidBefore = OfYear(db, archive.Id, year).Where(e => e.Item2.SupplyNum != supplyNum).Sum(e => paid(e.Item1));
                return Math.Max(0, due(db, archive, year, bags) - paidBefore);
            }
        }

        /// <summary>The awards of the rules in force for the year's bags before the supply number's, less the awards paid this year.</summary>
        public decimal GetAwardedOfThisYear(string idNum, string supplyNum) => Owed(idNum, supplyNum, (db, archive, year, bags) =>
        {
            int created = archive.Created.Year, awardYears = year - created + 1, reached = bags.Count;
            return db.AwardVindicates.Where(a => a.Status && a.ArchiveCreatedYears == created && a.AwardYears == awardYears && a.AwardTimes <= reached)
                .Select(a => a.AwardFee).ToList().Sum();
        }, p => p.Awarded);

        /// <summary>The subvention (setting VaccineSubvention, an injection) of the donor's vaccinations this year, less what was paid of it this year.</summary>
        public decimal GetVaccineSubvention(string idNum, string supplyNum)
        {
            var standard = Standard("VaccineSubvention", "疫苗注射补助标准（每针）");
            return Owed(idNum, supplyNum, (db, archive, year, bags) =>
            {
                DateTime from = new DateTime(year, 1, 1), to = from.AddYears(1);
                return standard * db.InjectInfos.Count(i => i.ArchiveId == archive.Id && i.InjectDate >= from && i.InjectDate < to);
            }, p => p.VaccineSubvention);
        }

        /// <summary>Saves the registration's payment (paid by this user of the department; made when the registration's bag was
        /// collected unless dto.Created is given) and marks its bag paid; false when it is paid already.</summary>
        public bool CreatePayment(PaymentDTO dto, string deptCode)
        {
            using (var db = NewContext())
            {
                var r = db.Registrations.FirstOrDefault(e => e.Id == dto.RegistrationId);
                if (r == null || db.Payments.Any(p => p.RegistrationId == r.Id)) return false;
                var payment = dto.CopyTo(new Payment(), "Id");
                payment.Id = Guid.NewGuid();
                payment.Payer = db.Users.Where(u => u.Id == UserId).Select(u => u.Name).FirstOrDefault();
                payment.Dept = deptCode;
                var bag = db.Plasmas.FirstOrDefault(p => p.RegistrationId == r.Id && !p.Deleted);
                if (payment.Created == default(DateTime)) payment.Created = bag?.DateCollected ?? r.DateCollected;
                payment.Updated = DateTime.Now;
                if (bag != null)
                {
                    bag.IsPaid = true;
                    bag.PaidDate = payment.Created;
                    bag.IsOnlinePaid = dto.IsOnlinePaid;
                }
                db.Payments.Add(payment);
                dto.Id = payment.Id;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the payment's fees as edited (by a user of the department); false when it is gone.</summary>
        public bool UpdatePayment(PaymentDTO dto, string deptCode)
        {
            using (var db = NewContext())
            {
                var payment = db.Payments.FirstOrDefault(p => p.Id == dto.Id);
                if (payment == null) return false;
                dto.CopyTo(payment, "Id", "RegistrationId", "Payer", "Created", "Updated");
                payment.Dept = deptCode;
                payment.Updated = DateTime.Now;
                var bag = db.Plasmas.FirstOrDefault(p => p.RegistrationId == payment.RegistrationId && !p.Deleted);
                if (bag != null) bag.IsOnlinePaid = dto.IsOnlinePaid;
                return db.SaveChanges() > 0;
            }
        }
    }
}
