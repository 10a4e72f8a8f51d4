/*
 * Shows and changes point (integral) records for plasma donor archives. Index either finds an
 * archive by a search criterion and jumps to Edit for that archive's point history, or lists point
 * records for a date range one page at a time. Edit finds the archive by ID number, then plasma
 * card, then archive id, in that priority. It builds a TotalIntegralModel, whose computed totals
 * the view reads. UseIntegral and AdjustmentIntegral each add one new integral record through the
 * service, then redirect back to Edit for the same archive.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Payment.Models;
using CALNELIA.Service;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.DTO.Plasma.PersonalInfo;

namespace CALNELIA.Web.Areas.Payment.Controllers
{
    public class IntegralController : PaymentBaseController
    {
        public override string ViewPower { get; } = "Integral";
        public ActionResult Index(QueryIntegralModel model)
        {
            #region 档案查询
            // The archive search runs only for a non-blank criterion. With no criterion, or with
            // no matching archive, control falls through to the date-range listing.
            if (!string.IsNullOrWhiteSpace(model.Crteria))
            {
                IntegralIdsNumModel ids = new IntegralIdsNumModel();
                int total;
                // The nullable numeric filters are cast to their enums only when present. A null
                // is passed on as "no filter".
                AreaTypeEnum? bloodStationType = null;
                if (model.AreaTypeValue.HasValue)
                {
                    bloodStationType = (AreaTypeEnum)model.AreaTypeValue.Value;
                }
                PlasmaStatusEnum? plasmaStatus = null;
                if (model.PlasmaStatusValue.HasValue)
                {
                    plasmaStatus = (PlasmaStatusEnum)model.PlasmaStatusValue.Value;
                }
                ArchiveStatusEnum? type = null;
                if (model.ArchiveStatusValue.HasValue)
                {
                    type = (ArchiveStatusEnum)model.ArchiveStatusValue.Value;
                }
                // Asks for every match in one page (offset 0, limit int.MaxValue), created between
                // 2000-01-01 and now.
                var list = ServiceManagerFactory.CreateArchiveService(UserGuid).GetAllArchives(type, plasmaStatus, bloodStationType, model.Crteria, new DateTime(2000, 1, 1), DateTime.Now, 0, int.MaxValue, out total, "", "");
                if (list.Count >= 1)
                {
                    // Only the first matching archive is used, even when several match.
                    ids.ArchiveId = list.FirstOrDefault().Id;
                    var tmpIntegral = ServiceManagerFactory.CreateIntegralService(UserGuid).GetIntegrals(ids.ArchiveId);
                    if (tmpIntegral.Integrals != null && tmpIntegral.Integrals.Count > 0)
                    {
                        // The redirect carries only ArchiveId as a route value, so Edit takes its
                        // archive-id branch.
                        return RedirectToAction("Edit", ids);
                    }
                    else
                    {
                        // The archive exists but has no points, so an empty list with Total 0 is
                        // shown and the range listing is skipped.
                        model.Total = 0;
                        model.integrals = new List<IntegralModel>();
                        ViewBag.QueryModel = model;
                        return View(model);
                    }

                }
            }
            #endregion

            int total2 = 0;
            // total2 is passed by ref and receives the total count for paging.
            var list2 = ServiceManagerFactory.CreateIntegralService(UserGuid).GetIntegrals(model.From, model.To, model.Offset, model.Limit, ref total2, false);
            model.Total = total2;
            var integrals = new List<IntegralModel>(list2.Count);
            foreach (var integralDTO in list2)
            {
                integrals.Add(ModelTransfer.IntegralTransfer(integralDTO));
            }
            model.integrals = integrals.ToList();
            model.Total = total2;
            ViewBag.QueryModel = model;
            return View(model);

        }

        public ActionResult Edit(IntegralIdsNumModel ids)
        {
            Guid archiveId = Guid.Empty;
            // Lookup priority: ID number, then plasma card, then ArchiveId. With none of the three
            // set (ArchiveId equal to Guid.Empty), the user goes back to Index.
            if (!string.IsNullOrWhiteSpace(ids.IdNum))
            {
                archiveId = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum).Id;
            }
            else if (!string.IsNullOrWhiteSpace(ids.PlasmaCard))
            {
                archiveId = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard).Id;
            }
            else
            {
                if (ids.ArchiveId.Equals(Guid.Empty))
                {
                    return RedirectToAction("Index");
                }
                archiveId = ids.ArchiveId;
            }
            var dto = ServiceManagerFactory.CreateIntegralService(UserGuid).GetIntegrals(archiveId);
            var integrals = new List<IntegralModel>(dto.Integrals.Count);
            foreach (var integralDTO in dto.Integrals)
            {
                integrals.Add(ModelTransfer.IntegralTransfer(integralDTO));
            }
            // Newest records come first.
            integrals = integrals.OrderByDescending(d => d.CreateDate).ToList();
            var model = new TotalIntegralModel()
            {
                Integrals = integrals,
            };
            return View(model);
        }

        [HttpPost]
        public ActionResult UseIntegral(decimal useIntegral, string note, Guid archiveId)
        {
            try
            {
                var integral = new CALNELIA.DTO.Plasma.Integral.IntegralDTO()
                {
                    ArchiveId = archiveId,
                    IntegralMarks = -Math.Abs(useIntegral),
                    Note = note,
                    IntergralOperator = this.User.User.Name,
                    IntegralOperatorBranchName = this.User.User.DeptName,
                    IntegralType = IntegralType.用户兑换
                };
                ServiceManagerFactory.CreateIntegralService(UserGuid).CreateIntegral(integral);
            }
            catch (NotEnouthMarksException)
            {
                // This message is stored under the key IntegralMessage, not Message.
                TempData["IntegralMessage"] = "兑换数额太大，积分不足";
            }
            // The anonymous ArchiveId value binds to IntegralIdsNumModel.ArchiveId for Edit.
            return RedirectToAction("Edit", new
            {
                ArchiveId = archiveId
            });
        }

        [HttpPost]
        public ActionResult AdjustmentIntegral(decimal useIntegral, string note, DateTime expiredDate, Guid archiveId)
        {
            try
            {
                var integral = new CALNELIA.DTO.Plasma.Integral.IntegralDTO()
                {
                    ArchiveId = archiveId,
                    IntegralMarks = useIntegral,
                    Note = note,
                    IntergralOperator = this.User.User.Name,
                    IntegralOperatorBranchName = this.User.User.DeptName,
                    IntegralType = IntegralType.AdjustmentExpired,
                    ExpiredDate = expiredDate
                };
                ServiceManagerFactory.CreateIntegralService(UserGuid).CreateIntegral(integral);
            }
            catch (NotEnouthMarksException)
            {
                TempData["Message"] = "扣除数额太大，积分不足";
            }
            return RedirectToAction("Edit", new
            {
                ArchiveId = archiveId
            });
        }
    }
}
