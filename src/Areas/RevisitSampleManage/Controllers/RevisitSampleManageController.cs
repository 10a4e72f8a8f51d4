/*
 * Serves the page that lists temporary blood samples and starts a background run that adds new
 * ones. Index pages through existing entries and shows messages passed through TempData. Get
 * guards the run with the shared Util.GetRevisitSample flag and loads candidate archives on the
 * request thread. It then hands the per-archive work to a Task and redirects to Index at once
 * without waiting for it. The flag is set before the task starts and cleared when the task ends or
 * loading fails, so a request arriving meanwhile only redirects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.RevisitSampleManage;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.RevisitSampleManage.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.RevisitSampleManage.Controllers
{
    public class RevisitSampleManageController : BaseController
    {
        public override string ViewPower { get; }

        /// <summary>
        /// Static so every request shares it; it makes reading and setting Util.GetRevisitSample a
        /// single step, so two requests cannot both see false and start a run.
        /// </summary>
        private static readonly object GetLocker = new object();

        public ActionResult Index(QuerRevisitSampleManageModel model)
        {
            var tempBloodSampleModelList = new List<TempBloodSampleModel>();

            // Offset and Limit pick the page, and the service returns the total match count
            // through the out parameter, which is copied to model.Total.
            var tempBloodSampleList = ServiceManagerFactory
                .CreateTempBloodSampleService(UserGuid)
                .GetTempBloodSampleList(model.Crteria, model.Offset, model.Limit, out var total);

            foreach (var tempBloodSample in tempBloodSampleList)
            {
                tempBloodSampleModelList.Add(ModelTransfer.TempBloodSampleModelTransfer(tempBloodSample));
            }

            model.Total = total;

            // TempData values survive a redirect until read, so messages set by an earlier action
            // show here once.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.TempBloodSampleList = tempBloodSampleModelList;
            ViewBag.QueryModel = model;

            return View();
        }

        public ActionResult Get()
        {
            try
            {
                lock (GetLocker)
                {
                    var getRevisitSample = Util.GetRevisitSample;
                    if (getRevisitSample)
                    {
                        return RedirectToAction("Index");
                    }
                    Util.GetRevisitSample = true;
                }
                object locker = new object();
                var tempBloodSampleModelList = new List<TempBloodSampleModel>();
                // Runs on the request thread, so a failure here reaches the catch below, which
                // clears the flag. Each entry's Key is used as the archive id in the loop.
                var plasmalist = ServiceManagerFactory.CreateCardService(UserGuid)
                                                         .GetCanCreateRevisitSampleArchives();

                var taskList = new List<Task>();

                Task ThreadTest = Task.Factory.StartNew(() =>
                {
                    lock (locker)
                    {
                        Util.GetRevisitSample = true;
                        try
                        {
                        foreach (var plasma in plasmalist)
                        {
                            var tempBloodSampleDTOFind = new TempBloodSampleDTO();
                            tempBloodSampleDTOFind.ArchiveId = plasma.Key;

                            var tempBloodSampleDTO = ServiceManagerFactory.CreateTempBloodSampleService(UserGuid)
                                .GetTempBloodSampleByArchiveIdLast(plasma.Key);

                            // An archive with no earlier temporary sample gets a new one. One with
                            // an earlier entry only gets one when that entry has a sample whose
                            // last blood test result is OK. Example: a last entry without SampleId
                            // is skipped, while one whose last result is OK gets a new entry.
                            if (tempBloodSampleDTO != null)
                            {
                                if (!tempBloodSampleDTO.SampleId.HasValue)
                                {
                                    continue;
                                }
                                if (tempBloodSampleDTO.Sample.BloodTestResults == null || tempBloodSampleDTO.Sample.BloodTestResults.Count == 0)
                                {
                                    continue;
                                }

                                if (tempBloodSampleDTO.Sample.BloodTestResults.LastOrDefault().Status !=
                                    AvailableOrNotEnum.OK)
                                {
                                    continue;
                                }
                            }

                            ServiceManagerFactory.CreateTempBloodSampleService(UserGuid)
                                .CreateTempBloodSample(tempBloodSampleDTOFind);
                        }
                        }
                        finally
                        {
                            // The flag is cleared once the run ends, whether or not it completed.
                            Util.GetRevisitSample = false;
                        }
                    }
                });

                taskList.Add(ThreadTest);
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the task do not reach this catch; it only handles
                // failures before the task starts, such as loading the archives.
                Util.GetRevisitSample = false;
                return RedirectToAction("Index");
            }

            return RedirectToAction("Index");
        }
    }
}
