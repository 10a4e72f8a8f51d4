/*
 * Holds one answered question of a medical record: a code, the question text, a YesOrNoEnum answer
 * and the id of its parent record.
 */
using CALNELIA.Utility.Enum;
using System;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class SubMedicalRecordModel
    {
        public int Code { get; set; }
        public Guid MedicalRecorId { get; set; }
        public string Question { get; set; }
        public YesOrNoEnum Result { get; set; }
        public DateTime Update { get; set; }
        public Guid Id { get; set; }
    }
}
