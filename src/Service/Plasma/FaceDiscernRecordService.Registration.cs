/*
 * Fetches the newest face-recognition record for one event and picture type. Ordering by Created
 * means that repeated recognitions of the same event yield only the latest.
 */
using System;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public partial interface IFaceDiscernRecordService
    {
        FaceDiscernRecordDto GetFaceRecord(Guid eventId, FacePictureTypeEnum type);
    }

    public partial class FaceDiscernRecordService
    {
        /// <summary>The latest face-recognition result of the event (a registration ...); null when none.</summary>
        public FaceDiscernRecordDto GetFaceRecord(Guid eventId, FacePictureTypeEnum type)
        {
            using (var db = NewContext())
                return db.FaceDiscernRecords.Where(f => f.EventId == eventId && f.FaceType == type)
                    .OrderByDescending(f => f.Created).FirstOrDefault().CopyTo(new FaceDiscernRecordDto());
        }
    }
}
