using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Face
{
    public class FaceDiscernRecordDto
    {
        public Guid Id { get; set; }
        public Guid? EventId { get; set; }
        public double? Score { get; set; }
        public FacePictureTypeEnum FaceType { get; set; }
        public DateTime Created { get; set; }
        public Guid CreatorId { get; set; }
        public string ImgUrl { get; set; }
    }
}
