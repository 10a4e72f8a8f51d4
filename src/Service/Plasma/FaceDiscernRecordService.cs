/*
 * Stores face-recognition records. Each DTO is copied to a new entity with a freshly generated Id,
 * so a caller-supplied Id is replaced, and the call reports whether SaveChanges wrote any row.
 */
using System;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Face;

namespace CALNELIA.Service.Plasma
{
    public partial interface IFaceDiscernRecordService
    {
        bool CreateFaceDiscernRecord(FaceDiscernRecordDto dto);
    }

    public partial class FaceDiscernRecordService : ServiceBase, IFaceDiscernRecordService
    {
        public FaceDiscernRecordService(Guid userId) : base(userId) { }

        public bool CreateFaceDiscernRecord(FaceDiscernRecordDto dto)
        {
            using (var db = NewContext())
            {
                var record = PropertyCopy.To(dto, new FaceDiscernRecord());
                record.Id = Guid.NewGuid();
                db.FaceDiscernRecords.Add(record);
                return db.SaveChanges() > 0;
            }
        }
    }
}
