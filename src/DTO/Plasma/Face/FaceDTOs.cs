/*
 * Carries face-recognition results. FaceRecordDTO pairs one captured picture and its Result text
 * with the donor's identity fields, and can hold the matching FaceDiscernRecordDto through
 * Discern. Score is a nullable double, so a discern record can exist with no score.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Face
{
    public class FaceDiscernRecordDto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a discern record need not belong to an event. Nothing here keeps it equal
        /// to the EventId of the FaceRecordDTO that holds it.
        /// </summary>
        public Guid? EventId { get; set; }
        public double? Score { get; set; }
        public FacePictureTypeEnum FaceType { get; set; }
        public DateTime Created { get; set; }
        public Guid CreatorId { get; set; }
        public string ImgUrl { get; set; }
    }

    /// <summary>A face-recognition record with the donor it was made for (the face-record list).</summary>
    public class FaceRecordDTO
    {
        public Guid Id { get; set; }
        public Guid? EventId { get; set; }
        public FacePictureTypeEnum Type { get; set; }
        public string Url { get; set; }
        public string Result { get; set; }
        public DateTime Created { get; set; }
        public string Name { get; set; }
        public string IDNum { get; set; }
        public GenderEnum Sex { get; set; }
        public string PlasmaCard { get; set; }
        public string SupplyNum { get; set; }
        /// <summary>
        /// Null unless a mapper attaches the discern record.
        /// </summary>
        public FaceDiscernRecordDto Discern { get; set; }
    }
}
