/*
 * Lists archive migrations that are waiting for approval and lets a user with approve power settle
 * them. Index loads migration records, keeps only those in Approving status and hands them to the
 * view together with any message left in TempData. Approve may first check, when archive sync is
 * enabled, that the donor's latest registration did not fail exam-info validation. It then passes
 * the approve flag to the migration service and redirects back to Index, carrying the outcome text
 * through TempData.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using CALNELIA.Web.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Service;
using CALNELIA.Web.Areas.MigrateArchive.Models;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Database.Entity.ArchiveMigration;
using CALNELIA.Utility.Exception;
using CALNELIA.DTO;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.MigrateArchive.Controllers
{
    public class ApproveMigrateController : BaseController
    {
        public override string ViewPower
        {
            get
            {
                return "ApproveMigrate";
            }
        }

        [PowerAuth(PowerEnum.ApproveMigrate_Read)]
        public ActionResult Index()
        {
            // The starting value is discarded, because the service call below assigns total
            // through its out parameter.
            int total = 10000;
            // Takes one page of up to 10000 records from DateTime.MinValue to now, with no
            // criteria and no card filter, so records past that page never reach the list.
            var migrateArchives = ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).GetAllMigrateArchive(null, DateTime.MinValue, DateTime.Now, 0, 10000, out total, null);
            List<MigrateArchiveModel> model = new List<MigrateArchiveModel>();
            foreach (var migrateArchive in migrateArchives)
            {
                // Filtering happens here in memory, so the page can show fewer rows than the
                // service returned.
                if (migrateArchive.MigrateStatus==MigrateStatusEnum.Approving)
                {
                    model.Add(ModelTransfer.MigrateArchiveTransfer(migrateArchive));
                }
            }
            ViewBag.MirgrateArchiveModels = model;
            // Picks up the text that Approve stored before it redirected here.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        [PowerAuth(PowerEnum.ApproveMigrate_Approve)]
        public ActionResult Approve(Guid id, bool approve)
        {
            // The validation check below runs only when this setting is on. With the setting off,
            // approval goes straight to the service.
            bool Asr = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(CALNELIA.Utility.Enum.SettingKeyEnum.EnableArchiveSyncServe,null);
            try
            {
                if (Asr)
                {
                    MigrateArchiveDTO migratearchive = ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).GetMigrateArchiveId(id);
                    RegistrationDTO r = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(migratearchive.ArchiveId, true);
                    // A Failed validation result blocks the migration and leaves it unchanged. The
                    // stored message tells the user that the donor still has information awaiting
                    // review.
                    if (r.ExamInfoValidateionResult == ExamInfoValidationResultEnum.Failed)
                    {
                        TempData["ErrorMsg"] = "该浆员还有信息未审核，不可进行档案迁移";
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (NoRegistrationException)
            {
            }
            catch (NotFoundException)
            {
            }
            // Execution also reaches this call when the check above threw NoRegistrationException
            // or NotFoundException, because those exceptions are swallowed and the migration is
            // then approved or rejected without the check.
            ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).Approve(id, approve);
            // The success text is stored under the ErrorMsg key because Index reads only that key.
            TempData["ErrorMsg"] = "操作成功";
            return RedirectToAction("Index");
        }
    }
}
