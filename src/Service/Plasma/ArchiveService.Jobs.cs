using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface IArchiveService
    {
        IList<ArchiveDTO> RejectOverAgePersons();
        bool UpdatePlasmaStatusForOverAgeArchive(Guid archiveId);
        void SyncAllArchivesRegularMark(ref string body);
        bool UpdateArchiveTemplatePlasmaType(Guid archiveId, int templatePlasmaType);
        bool Approve(ApproveArchiveDto dto);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class ArchiveService
    {
        /// <summary>The donors not yet refused for good who reached the age limit (MaxAgeLimit, for regular donors
        /// RegularMaxAgeLimit).</summary>
        public IList<ArchiveDTO> RejectOverAgePersons()
        {
            var settings = ServiceManagerFactory.CreateSettingService(UserId);
            var bornBy = DateTime.Today.AddYears(-settings.GetIntValue(SettingKeyEnum.MaxAgeLimit));
            var regularBornBy = DateTime.Today.AddYears(-settings.GetIntValue(SettingKeyEnum.RegularMaxAgeLimit));
            using (var db = NewContext())
                return db.Archives.Include("PersonalInfo").Where(a => a.PlasmaStatus != PlasmaStatusEnum.Canceled
                        && (a.IsRegular && a.PersonalInfo.Birthday <= regularBornBy || !a.IsRegular && a.PersonalInfo.Birthday <= bornBy))
                    .ToList().Select(a => ToDto(a, false)).ToList();
        }

        /// <summary>Refuses the donor for good (the registration screen's 永拒, Canceled) for his age, with the reason.</summary>
        public bool UpdatePlasmaStatusForOverAgeArchive(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, archiveId);
                archive.PlasmaStatus = PlasmaStatusEnum.Canceled;
                archive.Updated = DateTime.Now;
                db.RejectPlasmaReasons.Add(new RejectPlasmaReason
                {
                    Id = Guid.NewGuid(), ArchiveId = archiveId, RejectType = PlasmaStatusEnum.Canceled, Reason = "超龄永拒",
                    Creator = nameof(UpdatePlasmaStatusForOverAgeArchive), Created = DateTime.Now
                });
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Marks each donor with plasma regular or not by the registration's rule: after more than
        /// SameDayCollectingPlasmaLimitTime days since the last plasma a donor is not regular (but a regular one aged
        /// from MaxAge to under RegularPlasmaMaxAge under HurryUpPlautyPlasmaPlan); within them SetRegluarPlan
        /// interludeReturn makes him regular. The counts are added to body.
        /// </summary>
        public void SyncAllArchivesRegularMark(ref string body)
        {
            var settings = ServiceManagerFactory.CreateSettingService(UserId);
            var limitDays = settings.GetIntValue(SettingKeyEnum.SameDayCollectingPlasmaLimitTime);
            var hurryUp = settings.GetBoolValue(SettingKeyEnum.HurryUpPlautyPlasmaPlan);
            var plan = (SetRegluarPlanEnum)settings.GetIntValue(SettingKeyEnum.SetRegluarPlan);
            var today = DateTime.Today;
            var bornBy = today.AddYears(-settings.GetIntValue(SettingKeyEnum.MaxAge));
            var regularBornAfter = today.AddYears(-settings.GetIntValue(SettingKeyEnum.RegularPlasmaMaxAge));
            body += $"配置项：SameDayCollectingPlasmaLimitTime,配置值：{limitDays}\r\n配置项：SetRegluarPlan,配置值：{plan}\r\n";
            int toRegular = 0, toNotRegular = 0;
            using (var db = NewContext())
            {
                var lastPlasma = db.Plasmas.Where(p => !p.Deleted).GroupBy(p => p.ArchiveId)
                    .Select(g => new { ArchiveId = g.Key, Last = g.Max(p => p.DateCollected) }).ToList().ToDictionary(e => e.ArchiveId, e => e.Last);
                foreach (var archive in db.Archives.Include("PersonalInfo").ToList().Where(a => lastPlasma.ContainsKey(a.Id)))
                {
                    var birthday = archive.PersonalInfo.Birthday;
                    var regular = archive.IsRegular;
                    if ((today - lastPlasma[archive.Id].Date).TotalDays > limitDays)
                        regular = hurryUp && archive.IsRegular && birthday <= bornBy && birthday > regularBornAfter;
                    else if (plan == SetRegluarPlanEnum.interludeReturn)
                        regular = true;
                    if (regular == archive.IsRegular) continue;
                    if (regular) toRegular++; else toNotRegular++;
                    archive.IsRegular = regular;
                    archive.Updated = DateTime.Now;
                }
                db.SaveChanges();
            }
            body += $"非固定转为固定浆员：{toRegular}人\r\n固定转为非固定浆员：{toNotRegular}人\r\n";
        }

        /// <summary>Sets the plasma type the archive is collected for (a full course of a vaccine) and counts its tests
        /// from zero.</summary>
        public bool UpdateArchiveTemplatePlasmaType(Guid archiveId, int templatePlasmaType)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, archiveId);
                archive.TemplatePlasmaType = templatePlasmaType;
                archive.PlasmaTypeTestCount = 0;
                archive.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The cloud platform's answer to the card application: a waiting archive is passed (it waits for its
        /// card) or refused; false when it waits for none. ArchiveNotFoundException when no archive has the ID number.</summary>
        public bool Approve(ApproveArchiveDto dto)
        {
            using (var db = NewContext())
            {
                var archive = db.Archives.FirstOrDefault(a => a.PersonalInfo.IDNum == dto.IdNum) ?? throw new ArchiveNotFoundException(dto.IdNum);
                if (archive.ArchiveStatus != ArchiveStatusEnum.Wait) return false;
                archive.ArchiveStatus = dto.Passed ? ArchiveStatusEnum.Passd : ArchiveStatusEnum.Reject;
                archive.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }
    }
}
