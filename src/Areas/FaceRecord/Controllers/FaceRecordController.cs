/*
 * Lists face-recognition photo records for this station and returns the recognition score for one
 * event. Index pins the query to the station code from configuration, applies the other filters
 * and paging, and converts the results into view models. GetFaceScoreByEventId looks up one record
 * by event id and face type and returns its score as a two-decimal string.
 */
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Web.Areas.FaceRecord.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.FaceRecord.Controllers
{
    public class FaceRecordController : BaseController
    {
        /// <summary>
        /// Has no initializer or setter, so it always returns null.
        /// </summary>
        public override string ViewPower { get; }

        /// <summary>
        /// 人脸识别
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Index(QueryFaceRecordModel model)
        {
            model.Station = ConfigHelper.GetStr("Station.Code");

            int? type = null;
            // A faceType of 0 means no type filter, so null is sent instead.
            if (model.faceType != 0)
            {
                type = model.faceType;
            }

            int total;
            var facerecords = ServiceManagerFactory.CreateArchiveService(UserGuid).
                GetPhotoListByParam(model.From, model.To, model.Offset, model.Limit, out total, model.Station, type, model.Crteria, model.CardSn, model.SupplySn);
            var facerecord = new List<FaceRecordModel>();
            foreach (var f in facerecords)
            {
                facerecord.Add(ModelTransfer.FaceRecordTransfer(f));
            }
            model.Total = total;
            ViewBag.CanteenList = facerecord;
            ViewBag.QueryModel = model;
            // Shows an error message placed in TempData by an earlier request, if one exists.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        /// <summary>
        /// 获取人脸识别
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult GetFaceScoreByEventId(FaceDiscernRecordDto record)
        {
            // EventId must be set, because .Value is read.
            var facerecords = ServiceManagerFactory.CreateFaceDiscernRecordService(UserGuid).GetFaceRecord(record.EventId.Value,record.FaceType);
            if (facerecords == null)
                return null;
            // Cuts the score to two decimals toward zero instead of rounding. For example 0.8765
            // becomes 87.65, then the int 87, then 0.87.
            Double score = (Double)(int)(facerecords.Score * 100) / 100;
            string str = score.ToString();
            return Json(str, JsonRequestBehavior.AllowGet);
        }
    }
}
