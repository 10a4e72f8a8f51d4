/*
 * Serves the pages and form posts for scrapping plasma units: a paged list of scrap records, one
 * record loaded by scrap-record id or by supply number, creating a scrap record, and auditing,
 * re-saving or deleting one. Each write action stores a result message in TempData and redirects,
 * and Index reads that message back on the next request. Scrap is the shared core of ScrapAndAudit
 * and ScrapWithAudit, which pass their mode to it through ViewData. Record uses the plasma's
 * status and package to decide whether the view may offer scrap or restore.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.ScrapPlasma;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Collecting.Controllers
{
    public class ScrapPlasmaController : CollectingBaseController
    {
        /// <summary>
        /// This controller returns the string ScrapPlasma for the base controller's ViewPower
        /// member.
        /// </summary>
        public override string ViewPower
        {
            get { return "ScrapPlasma"; }
        }
        [HttpGet]
        public ActionResult Index(QueryScrapPlasmaModel model)
        {
            int total;
            // The out parameter total is copied into model.Total so the view gets the count along
            // with the page of records.
            IList<ScrapPlasmaRecordDTO> records = ServiceManagerFactory.CreateScrapPlasmaService().GetScrapPlasmaRecords(model.Crteria, model.SupplySn,
                model.From, model.To, model.Offset, model.Limit, out total);
            model.Total = total;
            ViewBag.ScrapRecords = ModelTransfer.ScrapPlasmaRecordsTransfer(records);
            ViewBag.QueryModel = model;
            var errorMsg = TempData.ContainsKey("ScrapMessage") ? TempData["ScrapMessage"] as string : null;
            // If both messages exist, RestoreScrapMessage wins because it overwrites the earlier
            // value; reading through the TempData indexer also marks the entries for removal after
            // this request.
            errorMsg = TempData.ContainsKey("RestoreScrapMessage") ? TempData["RestoreScrapMessage"] as string : errorMsg;
            ViewBag.ErrorMsg = errorMsg;
            return View();
        }
        [HttpGet]
        public ActionResult Record(Guid? id, string supplyNum, string handle)
        {
            // The model starts empty, so with neither an id nor a non-blank supplyNum the view
            // renders it with no error.
            ScrapPlasmaModel record = new ScrapPlasmaModel();
            string error = null;
            try
            {
                IPlasmaService plasmaService = ServiceManagerFactory.CreatePlasmaService(User.User.UserId);
                // Without an id, the plasma is looked up by its trimmed supply number; with an id,
                // the scrap record is loaded directly and the status checks below are skipped.
                if (!id.HasValue)
                {
                    if (!string.IsNullOrWhiteSpace(supplyNum))
                    {
                        supplyNum = supplyNum.Trim();
                        var plasma = plasmaService.GetPlasma(supplyNum);
                        record.Plasma = ModelTransfer.PlasmaTransfer(plasma, true, false);
                        record.PlasmaId = plasma.Id;
                        // Scrap or restore is considered only when the plasma is not in a package
                        // located at 客户 and its status is 待打包 or 未审核; any other combination falls
                        // to the else branch.
                        if ((plasma.Package == null || plasma.Package.BloodLocation != BloodLocationEnum.客户) &&
                            (plasma.BloodStatus == BloodStatusEnum.待打包 ||
                             plasma.BloodStatus == BloodStatusEnum.未审核))
                        {
                            // For status 待打包, an unpackaged unit can be scrapped, but a packaged
                            // one only if its package has no WareHouseOutBill.
                            if (plasma.BloodStatus == BloodStatusEnum.待打包)
                            {
                                if (plasma.Package == null)
                                {
                                    record.CanScrapped = true;
                                }
                                else
                                {
                                    record.CanScrapped = plasma.Package.WareHouseOutBill == null;
                                    if (!record.CanScrapped)
                                    {
                                        error = "该血浆已经出库，无法执行报废操作。";
                                    }
                                }

                                record.CanRestoreToPackage = false;
                                record.AlreadyScrapped = false;
                            }
                            else
                            {
                                // Status 未审核 is handled as already scrapped, so the existing scrap
                                // record replaces the model built above, including the Plasma and
                                // PlasmaId just set.
                                var scrapRecord =ServiceManagerFactory.CreateScrapPlasmaService().GetScrapPlasmaRecord(supplyNum);
                                record = ModelTransfer.ScrapPlasmaRecordTransfer(scrapRecord);
                                if (scrapRecord.PackageId.HasValue && scrapRecord.PackNum.HasValue)
                                {
                                    // Restoring to the original slot is allowed only if that
                                    // package position is reported empty; the message shows the
                                    // slot, e.g. PackNum 3 gives position 3.
                                    record.CanRestoreToPackage = plasmaService.CheckPackageLocEmpty(scrapRecord.PackageId.Value,
                                        scrapRecord.PackNum.Value);
                                    error = string.Format("该血浆已经报废，还原该血浆后，该血浆将还原到原箱第{0}号位置。", scrapRecord.PackNum);
                                }
                                else
                                {
                                    record.CanRestoreToPackage = false;
                                    error = "该血浆已经报废，还原该血浆后，无法还原到原位置，请重新装箱操作。";
                                }
                            }
                        }
                        else
                        {
                            record.CanScrapped = false;
                            error = "该血浆已经出库或者自动报废或者处于非正常状态无法手动报废。";
                        }
                    }
                }
                else
                {
                    var scrapRecord = ServiceManagerFactory.CreateScrapPlasmaService().GetScrapPlasmaRecord(id.Value);
                    record = ModelTransfer.ScrapPlasmaRecordTransfer(scrapRecord);
                }

                // Handle-specific checks run only when the model has a non-empty Id, so they are
                // skipped for a model whose Id was never set.
                if (record.Id != Guid.Empty)
                {
                    ViewBag.handle = handle;
                    // The restore check repeats the one above so the id path gets the same flag
                    // and message; it overwrites any earlier error.
                    if (handle == "restore")
                    {
                        if (record.PackageId.HasValue && record.PackNum.HasValue)
                        {
                            record.CanRestoreToPackage = plasmaService.CheckPackageLocEmpty(record.PackageId.Value,
                                            record.PackNum.Value);
                            error = string.Format("该血浆已经报废，还原该血浆后，该血浆将还原到原箱第{0}号位置。", record.PackNum);
                        }
                        else
                        {
                            record.CanRestoreToPackage = false;
                            error = "该血浆已经报废，还原该血浆后，无法还原到原位置，请重新装箱操作。";
                        }
                    }
                    else if (handle == "audit")
                    {
                        if (record.IsAudit)
                            error = "该血浆报废信息已审核。"; 
                    }
                }
            }
            catch (Utility.Exception.EntityNotExistException)
            {
                string scrapPlasmaId = id.HasValue ? id.ToString() : "";
                Log.Warn(string.Format("Can not find Scrap plasma record with id{0} or supply {1}", scrapPlasmaId, supplyNum ?? ""));
                error = "找不到该血浆报废记录，请核对后再查询。";

            }
            catch (Utility.Exception.NotFoundException)
            {
                string plasmaId = id.HasValue ? id.ToString() : "";
                Log.Warn(string.Format("Can not find plasma with id{0} or supply {1}", plasmaId, supplyNum ?? ""));
                error = "找不到该血浆记录，请核对后再查询。";

            }
            ViewBag.ErrorMsg = error;
            return View(record);
        }
        [HttpPost]
        public ActionResult Scrap(ScrapPlasmaModel record)
        {
            string errorMsg = null;
            // Handler and Reason are only checked for null, so empty strings still reach the
            // service.
            if (record.PlasmaId != Guid.Empty && record.Handler != null
                && record.Reason != null)
            {
                ScrapPlasmaRecordDTO dto = new ScrapPlasmaRecordDTO
                {
                    Handler = record.Handler,
                    Created = DateTime.Now,
                    PlasmaId = record.PlasmaId,
                    Reason = record.Reason,
                    ScrapDate = record.ScrapDate,
                    Remark = record.Remark,
                    HandleInfo = record.HandleInfo,
                    HandleImg = record.HandleImg
                };
                var res = ServiceManagerFactory.CreateScrapPlasmaService(User.User.UserId).Create(dto);
                if (res != null)
                {
                    errorMsg = "血浆报废创建成功";
                    // The mode is put in ViewData by ScrapAndAudit or ScrapWithAudit in this same
                    // request; a direct post to Scrap has no mode and only creates the record.
                    string auditType = ViewData["AuditType"] == null ? null : ViewData["AuditType"].ToString();
                    if (auditType == "ScrapAndAudit")
                    {
                        // Audit writes its own message and redirect, so the creation message set
                        // above is not shown in this mode.
                        return Audit(res.Id);
                    }
                    else if (auditType == "ScrapWithAudit")
                    {
                        try
                        {
                            // Only an exception triggers ReSave on the new record; a false result
                            // from Audit leaves the creation message unchanged.
                            ServiceManagerFactory.CreateScrapPlasmaService(User.User.UserId).Audit(res.Id);
                        }
                        catch
                        {
                            ServiceManagerFactory.CreateScrapPlasmaService(User.User.UserId).ReSave(res.Id);
                            errorMsg = "提交失败";
                        }
                    }
                }
                else
                {
                    errorMsg = "血浆报废创建失败";
                }

            }
            else
            {
                errorMsg = "报废信息不全，无法报废，请查证报废信息后再尝试。";
            }
            // All three outcomes store their message under ScrapMessage, which Index reads back.
            TempData["ScrapMessage"] = errorMsg;
            return SaveAutoRedirect("Record");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Restore(Guid id)
        {
            string msg;
            var service = ServiceManagerFactory.CreateScrapPlasmaService(User.User.UserId);
            // A scrapped unit is restored by deleting its scrap record, and the outcome goes into
            // RestoreScrapMessage for Index.
            bool success = service.Delete(id);
            if (success)
            {
                msg = "血浆恢复成功";

            }
            else
            {
                msg = "血浆恢复失败";
            }
            TempData["RestoreScrapMessage"] = msg;
            return RedirectToAction("Index");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Audit(Guid id)
        {
            string msg;
            var service = ServiceManagerFactory.CreateScrapPlasmaService(User.User.UserId);
            // Audit also reports under RestoreScrapMessage, the key Index prefers when both are
            // set.
            bool success = service.Audit(id);
            if (success)
            {
                msg = "报废信息审核成功";

            }
            else
            {
                msg = "报废信息审核失败";
            }
            TempData["RestoreScrapMessage"] = msg;
            return SaveAutoRedirect("Index");
        }
        [HttpPost]
        public ActionResult ScrapAndAudit(ScrapPlasmaModel record)
        {
            // ViewData lasts only for this request, so the flag reaches Scrap only because Scrap
            // is called directly rather than through a redirect.
            ViewData["AuditType"] = "ScrapAndAudit";
            return Scrap(record);
        }
        [HttpPost]
        public ActionResult ScrapWithAudit(ScrapPlasmaModel record)
        {
            ViewData["AuditType"] = "ScrapWithAudit";
            return Scrap(record);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ReSave(Guid id)
        {
            string msg;
            var service = ServiceManagerFactory.CreateScrapPlasmaService(User.User.UserId);
            // This is the same ReSave call Scrap uses to roll back a failed audit, run here on
            // request for the given id.
            bool success = service.ReSave(id);
            if (success)
            {
                msg = "报废信息还原成功";

            }
            else
            {
                msg = "报废信息还原失败";
            }
            TempData["RestoreScrapMessage"] = msg;
            return RedirectToAction("Index");
        }

    }

}
