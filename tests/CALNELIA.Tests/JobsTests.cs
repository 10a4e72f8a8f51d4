/*
 * Runs each scheduled Quartz job once, directly and synchronously, against the shared site
 * database and checks what the job changed; the last test drives the scheduler itself through the
 * Jobs pages. Each test builds its own donors with the Donors helpers and direct PowerContext
 * writes. It turns on the setting the job reads through WithSetting, only for the run, and then
 * reads the result back through the archive service, the database or the admin pages. Mail checks
 * count the captured messages before a run and look only at the ones added after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service;
using CALNELIA.Redis;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Queue;
using CALNELIA.Web.Infrastructure.Jobs;
using CALNELIA.Web.Jobs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>The scheduled jobs, each run once here (as its trigger runs it) on the site's database, and the
    /// scheduler controlled through JobsController.</summary>
    [Collection("site")]
    public class JobsTests
    {
        /// <summary>
        /// Admin browser used both to create donors and to read the pages where a job's result
        /// shows.
        /// </summary>
        private readonly Browser _admin;
        /// <summary>
        /// Archive service the tests read and update archives through directly, without going
        /// through the pages.
        /// </summary>
        private readonly IArchiveService _archives = ServiceManagerFactory.CreateArchiveService();

        /// <summary>
        /// xUnit builds this class anew for each test, so every test opens its own admin session on
        /// the fixture's site.
        /// </summary>
        public JobsTests(SiteFixture site) => _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);

        /// <summary>
        /// Executes the job with a null context and blocks until its task ends; GetResult rethrows
        /// the job's own exception, so a failing job fails the test with that exception.
        /// </summary>
        private static void Run(IJob job) => job.Execute(null).GetAwaiter().GetResult();

        /// <summary>
        /// Writes value, runs the action and writes back in a finally block, so the setting is
        /// reset even when an assertion inside the action throws. The value written back is the one
        /// passed in, not one read beforehand, so after the call the setting holds back whatever it
        /// held before.
        /// </summary>
        private static void WithSetting(SettingKeyEnum key, string value, string back, Action action)
        {
            var settings = ServiceManagerFactory.CreateSettingService();
            settings.UpdateSetting(new SettingDTO { Key = key.ToString(), Value = value });
            try { action(); }
            finally { settings.UpdateSetting(new SettingDTO { Key = key.ToString(), Value = back }); }
        }

        /// <summary>
        /// Reads every mail the local capture has received as a JSON array; nothing here empties
        /// it, so callers compare against a count taken earlier.
        /// </summary>
        private static JArray Mails()
        {
            using (var client = new HttpClient())
                return JArray.Parse(client.GetStringAsync("http://127.0.0.1:8070/mail/List").Result);
        }

        [Fact]
        public void An_over_age_donor_is_refused_for_good_but_a_regular_one_under_his_limit_is_not_and_the_run_is_mailed()
        {
            // Creates a donor born 56 years ago and sets his regular flag; the two donors made
            // from it differ only in that flag.
            ArchiveDTO Aged(bool regular)
            {
                var archive = _archives.GetArchiveByIdNum(Donors.Create(_admin));
                archive.PersonalInfo.Birthday = DateTime.Today.AddYears(-56);
                _archives.UpdatePersonalInfo(archive);
                _archives.UpdateIsRegular(archive.Id, regular);
                return archive;
            }
            var over = Aged(false);
            var regular = Aged(true);
            // Mails already captured before the run; Skip(mails) below leaves only the ones sent
            // after it.
            var mails = Mails().Count;
            // AutoRejectAge is on only while the job runs, and is set back to false afterwards.
            WithSetting(SettingKeyEnum.AutoRejectAge, "true", "false", () => Run(new RejectOverAgePersonsJob()));

            // The over-age donor's permanent refusal and its over-age reason show when a
            // registration is started for his ID number.
            var screen = _admin.Get("Regist/Registration/Create?IdNum=" + over.PersonalInfo.IDNum);
            Assert.Contains("该浆员已经被永拒献浆", screen);
            Assert.Contains("超龄永拒", screen);
            // The regular donor of the same age keeps a status other than Canceled.
            Assert.NotEqual(PlasmaStatusEnum.Canceled, _archives.GetArchiveByArchiveId(regular.Id).PlasmaStatus);
            // Among the new mails, the last one whose subject names the job is taken as the run's
            // report.
            var mail = Mails().Skip(mails).Last(m => ((string)m["Subject"]).Contains(nameof(RejectOverAgePersonsJob)));
            Assert.Contains("station@localhost", mail["To"].Values<string>());
            Assert.Contains("超龄浆员人数", (string)mail["Body"]);
        }

        [Fact]
        public void Regular_marks_follow_the_last_plasma()
        {
            // Creates a donor with the given regular flag and one plasma collected daysAgo days
            // before today. The plasma is written straight to the database with a fresh
            // registration id that matches no registration row.
            Guid WithPlasma(bool regular, int daysAgo)
            {
                var archive = _archives.GetArchiveByIdNum(Donors.Create(_admin));
                _archives.UpdateIsRegular(archive.Id, regular);
                using (var db = new PowerContext())
                {
                    db.Plasmas.Add(new Plasma { Id = Guid.NewGuid(), ArchiveId = archive.Id, RegistrationId = Guid.NewGuid(), DateCollected = DateTime.Today.AddDays(-daysAgo) });
                    db.SaveChanges();
                }
                return archive.Id;
            }
            // A regular donor whose last plasma is 200 days old and an irregular one who gave 10
            // days ago; the plan setting is stored as the enum's number and set to "0" after the
            // run.
            var lapsed = WithPlasma(true, 200);
            var back = WithPlasma(false, 10);
            WithSetting(SettingKeyEnum.SetRegluarPlan, ((int)SetRegluarPlanEnum.interludeReturn).ToString(), "0", () => Run(new UpdateRegularArchiveJob()));

            // The job clears the lapsed donor's mark and sets the mark for the returning one.
            Assert.False(_archives.GetArchiveByArchiveId(lapsed).IsRegular);
            Assert.True(_archives.GetArchiveByArchiveId(back).IsRegular);
        }

        [Fact]
        public void A_full_course_of_a_vaccine_sets_the_plasma_type_and_its_injections_are_handled()
        {
            // All vaccines are loaded once; Injected picks one by name, and that name must match
            // exactly one vaccine.
            var vaccines = ServiceManagerFactory.CreateVaccineService().GetAllVaccines();
            var injects = ServiceManagerFactory.CreateInjectInfoService();
            // Creates a donor and records one injection entry for him with the given vaccine and
            // injection count, dated now.
            Guid Injected(string vaccine, int times)
            {
                var archiveId = _archives.GetArchiveByIdNum(Donors.Create(_admin)).Id;
                injects.CreateInjectInfo(new InjectInfoDTO { ArchiveId = archiveId, VaccineId = vaccines.Single(v => v.Name == vaccine).Id, InjectTimes = times, InjectDate = DateTime.Now });
                return archiveId;
            }
            var tetanus = vaccines.Single(v => v.Name == "破伤风疫苗");
            // The first donor gets the tetanus vaccine with its own required count. The second
            // gets the same count of another vaccine, which the assertions expect not to complete
            // a course.
            var full = Injected(tetanus.Name, tetanus.Times);
            var partial = Injected("狂犬疫苗", tetanus.Times);
            Run(new PlasmaStatusSyncJob());

            // Only the full course sets the archive's plasma type to the vaccine's type and takes
            // the injection off the unhandled list. The other archive keeps type 0, and its
            // injection stays waiting.
            Assert.Equal(tetanus.Type, _archives.GetArchiveByArchiveId(full).TemplatePlasmaType);
            Assert.Equal(0, _archives.GetArchiveByArchiveId(partial).TemplatePlasmaType);
            var waiting = injects.GetInjectInfosNotHandled();
            Assert.DoesNotContain(waiting, i => i.ArchiveId == full);
            Assert.Contains(waiting, i => i.ArchiveId == partial);
        }

        [Fact]
        public void The_cloud_platforms_answers_in_the_queue_pass_or_refuse_the_card_applications()
        {
            // Two donors apply for cards through the Card pages. Their answers are then published
            // to the queue under the cloud platform token, for the sync job to consume.
            var passed = Donors.Create(_admin, name: "平台通过");
            var refused = Donors.Create(_admin, name: "平台拒绝");
            foreach (var idNum in new[] { passed, refused })
                _admin.Post("Card/Apply/Create/" + Donors.ArchiveId(_admin, idNum), new Dictionary<string, string>());
            // The queue helper is disposed once both answers are published, before the job runs.
            using (var queue = new QueueHelper())
            {
                queue.Publish(new QueueImpl(ConfigHelper.CloudPlatformToken), new ApproveArchiveDto { IdNum = passed, Passed = true });
                queue.Publish(new QueueImpl(ConfigHelper.CloudPlatformToken), new ApproveArchiveDto { IdNum = refused, Passed = false });
            }
            Run(new ApplySyncJob());

            // The passed donor reaches the card delivery list, and the refused donor's archive
            // status becomes Reject.
            Assert.Contains("平台通过", _admin.Get("Card/Deliver/Index?Crteria=" + passed));
            Assert.Equal(ArchiveStatusEnum.Reject, _archives.GetArchiveByIdNum(refused).ArchiveStatus);
        }

        [Fact]
        public void A_plasma_past_its_quarantine_is_scrapped_by_the_job_only_where_AutoQuarantineScrapPlasma_is_on()
        {
            // Plasma of a newly collected donor, back-dated below to 91 days, one day past the
            // 90-day setting the job reads.
            Donors.Collected(_admin, out var supplyNum);
            // Reads the bag through a new context on each call, so it sees the status the job
            // wrote rather than an entity loaded before the run.
            Func<Plasma> plasma = () => { using (var db = new PowerContext()) return db.Plasmas.Single(p => p.SupplySn == supplyNum); };
            using (var db = new PowerContext())
            {
                db.Plasmas.Single(p => p.SupplySn == supplyNum).DateCollected = DateTime.Today.AddDays(-91);
                db.SaveChanges();
            }
            WithSetting(SettingKeyEnum.HowDaysFromLastPlasmaCanCreateRevistSample, "90", "0", () =>
            {
                // Before the scrap setting is turned on, the job leaves the bag's blood status at
                // NoBlood.
                Run(new ScrapPlasmaJob());
                Assert.Equal(BloodStatusEnum.NoBlood, plasma().BloodStatus);
                // With AutoQuarantineScrapPlasma on only for this second run, the job changes the
                // status to the member asserted next.
                WithSetting(SettingKeyEnum.AutoQuarantineScrapPlasma, "true", "false", () => Run(new ScrapPlasmaJob()));
                Assert.Equal(BloodStatusEnum.未审核, plasma().BloodStatus);
            });
        }

        [Fact]
        public void A_bag_whose_sample_went_missing_is_sampled_by_the_job_from_its_file()
        {
            // A registered donor whose plasma row is added by hand with no sample, so only the job
            // can create the missing sample.
            var supplyNum = Donors.Register(_admin, Donors.Create(_admin));
            var registrations = ServiceManagerFactory.CreateRegistrationService();
            var registration = registrations.GetRegistration(supplyNum);
            var plasma = new Plasma { Id = Guid.NewGuid(), ArchiveId = registration.ArchiveId, RegistrationId = registration.Id, SupplySn = supplyNum, DateCollected = DateTime.Now };
            using (var db = new PowerContext())
            {
                db.Plasmas.Add(plasma);
                db.SaveChanges();
            }
            // The job reads JSON files named by supply number from this folder. One file is for
            // the real bag and carries the reweigh operator and branch; the other is for a supply
            // number that has no registration.
            Directory.CreateDirectory(CacheHelper.FilePath);
            var file = Path.Combine(CacheHelper.FilePath, supplyNum + ".json");
            File.WriteAllText(file, JsonConvert.SerializeObject(new { UserId = Guid.Empty, plasma.Id, plasma.SupplySn, ReweightOperator = "复称员", ReweightBranchCode = "001", ReweightBranch = "浆站" }));
            var unknown = Path.Combine(CacheHelper.FilePath, "0" + supplyNum + ".json");
            File.WriteAllText(unknown, JsonConvert.SerializeObject(new { UserId = Guid.Empty, Id = Guid.NewGuid(), SupplySn = "0" + supplyNum }));
            Run(new CreateMissingSamplesJob());

            // The job deletes the file it turned into a sample; the unmatched file stays, and the
            // test removes it.
            Assert.False(File.Exists(file));
            File.WriteAllText(unknown, ""); // the job closed the file it could not process, or this write is a sharing violation
            File.Delete(unknown);
            // The registration now points to the new sample, whose operator comes from the file's
            // reweigh operator and whose number is the supply number.
            var sample = ServiceManagerFactory.CreateSamplingService().GetSample(registrations.GetRegistration(supplyNum).BloodSampleId.Value);
            Assert.Equal("复称员", sample.CollectOperator);
            Assert.Equal(supplyNum, sample.SampleNum);
        }

        [Fact]
        public void The_scheduler_is_paused_resumed_cleared_and_restarted_through_the_jobs_pages()
        {
            // Every trigger of every job in the Jobs/Status JSON, flattened into one array.
            JToken[] Triggers() => JObject.Parse(_admin.Get("Jobs/Status"))["Jobs"].SelectMany(j => j["Triggers"]).ToArray();
            // Calls one scheduler action page and checks that it answered OK with the jobs page.
            // It then checks the trigger count and that every trigger is in the given state.
            void Go(string action, string state, int count)
            {
                Assert.Contains("计划任务", _admin.Get("Jobs/" + action));
                Assert.Equal(HttpStatusCode.OK, _admin.Last.StatusCode);
                var triggers = Triggers();
                Assert.Equal(count, triggers.Length);
                Assert.All(triggers, t => Assert.Equal(state, (string)t["State"]));
            }
            // The steps run in this order, each starting from the state the last one left: seven
            // triggers are paused, resumed to Normal, removed by Clear (where the state check
            // passes vacuously on no triggers) and all seven are back after Restart.
            Go("Pause", "Paused", 7);
            Go("Resume", "Normal", 7);
            Go("Clear", null, 0);
            Go("Restart", "Normal", 7);
        }
    }
}
