using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.Integral;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IIntegralService
    {
        TotalIntegralDTO GetIntegrals(Guid archiveId);
        IList<IntegralDTO> GetIntegrals(DateTime from, DateTime to, int offset, int limit, ref int total, bool onlyAvailable);
        bool CreateIntegral(IntegralDTO dto);
        uint AddIntegralAfterCollectingPlasma(Guid registrationId, string operatorName, string branchName);
    }

    /// <summary>
    /// The donors' points ledger. Every change is a new entry: points spent (a redemption or a negative adjustment) mark the
    /// entries they take, those expiring first, as exchanged, with an entry for what is left of the last one taken; the
    /// spending entry is marked too, so that the available points are the unmarked entries not expired.
    /// </summary>
    public class IntegralService : ServiceBase, IIntegralService
    {
        public IntegralService(Guid userId) : base(userId) { }

        /// <summary>The archive's entries, oldest first, with the archive.</summary>
        public TotalIntegralDTO GetIntegrals(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == archiveId);
                return new TotalIntegralDTO
                {
                    Integrals = db.Integrals.Where(i => i.ArchiveId == archiveId).OrderBy(i => i.CreateDate).ToList().Select(i =>
                    {
                        var dto = i.CopyTo(new IntegralDTO());
                        dto.Archive = archive == null ? null : ArchiveService.ToDto(archive, false);
                        return dto;
                    }).ToList()
                };
            }
        }

        /// <summary>One page of the entries made from..to (only those still available when asked), newest first, with their archives.</summary>
        public IList<IntegralDTO> GetIntegrals(DateTime from, DateTime to, int offset, int limit, ref int total, bool onlyAvailable)
        {
            var now = DateTime.Now;
            using (var db = NewContext())
            {
                var q = from i in db.Integrals
                        join a in db.Archives on i.ArchiveId equals a.Id
                        where i.CreateDate >= @from && i.CreateDate <= to
                        select new { i, a, a.PersonalInfo };
                if (onlyAvailable) q = q.Where(e => e.i.ExchangeFlag == null && e.i.ExpiredDate > now);
                total = q.Count();
                return q.OrderByDescending(e => e.i.CreateDate).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.i.CopyTo(new IntegralDTO());
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>Adds the entry; negative marks spend available points, NotEnouthMarksException when there are too few.</summary>
        public bool CreateIntegral(IntegralDTO dto)
        {
            var now = DateTime.Now;
            using (var db = NewContext())
            {
                var entry = dto.CopyTo(new Integral(), "Id");
                entry.Id = Guid.NewGuid();
                entry.CreateDate = now;
                var spend = -dto.IntegralMarks;
                if (spend > 0)
                {
                    var available = db.Integrals.Where(i => i.ArchiveId == dto.ArchiveId && i.ExchangeFlag == null && i.ExpiredDate > now && i.IntegralMarks > 0)
                        .OrderBy(i => i.ExpiredDate).ToList();
                    if (available.Sum(i => i.IntegralMarks) < spend) throw new NotEnouthMarksException();
                    foreach (var taken in available.TakeWhile(i => spend > 0))
                    {
                        if (taken.IntegralMarks > spend)
                        {
                            var left = taken.CopyTo(new Integral(), "Id");
                            left.Id = Guid.NewGuid();
                            left.IntegralMarks = taken.IntegralMarks - spend;
                            db.Integrals.Add(left);
                        }
                        spend -= taken.IntegralMarks;
                        Exchange(taken, dto.IntergralOperator, now);
                    }
                    Exchange(entry, dto.IntergralOperator, now);
                }
                db.Integrals.Add(entry);
                return db.SaveChanges() > 0;
            }
        }

        private static void Exchange(Integral entry, string operatorName, DateTime now)
        {
            entry.ExchangeFlag = "1";
            entry.ExchangeDate = now;
            entry.ExchangeOperator = operatorName;
        }

        /// <summary>
        /// Gives the donor of the registration the points of a plasma (setting IntegralPerPlasma, 10 by default), valid for a
        /// year from its collection; returns them (0 when the registration has no bag). AlreadyExistException when it has had them.
        /// </summary>
        public uint AddIntegralAfterCollectingPlasma(Guid registrationId, string operatorName, string branchName)
        {
            uint marks;
            uint.TryParse(ServiceManagerFactory.CreateSettingService(UserId).GetStringValue("IntegralPerPlasma", new SettingDTO
            {
                Key = "IntegralPerPlasma", Value = "10", Type = SettingTypeEnum.String, Title = "每次献浆积分", Description = "浆员每次献浆（付费时）获得的积分"
            }).Trim(), out marks);
            using (var db = NewContext())
            {
                var bag = db.Plasmas.FirstOrDefault(p => p.RegistrationId == registrationId && !p.Deleted);
                if (bag == null) return 0;
                if (db.Integrals.Any(i => i.RegistrationId == registrationId && i.IntegralType == IntegralType.Normal)) throw new AlreadyExistException(registrationId.ToString());
                db.Integrals.Add(new Integral
                {
                    Id = Guid.NewGuid(), ArchiveId = bag.ArchiveId, RegistrationId = registrationId, CreateDate = DateTime.Now,
                    Times = db.Plasmas.Count(p => p.ArchiveId == bag.ArchiveId && !p.Deleted && p.DateCollected <= bag.DateCollected),
                    IntegralType = IntegralType.Normal, IntegralMarks = marks, IntergralOperator = operatorName, IntegralOperatorBranchName = branchName,
                    ExpiredDate = bag.DateCollected.AddYears(1)
                });
                db.SaveChanges();
                return marks;
            }
        }
    }
}
