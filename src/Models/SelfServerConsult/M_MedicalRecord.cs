/*
 * Three plain data types: a numbered question, and a post body that ties an archive Id and
 * organisation codes to a list of question-and-result pairs.
 */
using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Models.SelfServerConsult
{
    public class M_MedicalRecord_Get
    {
        public int No { get; set; }
        public string Question { get; set; }
    }
    public class M_MedicalRecord_Post
    {
        public Guid ArchiveId { get; set; }
        public List<M_MedicalRecordSub_Post> MedicalRecordSubList { get; set; }
        public string CreateOrgId { get; set; }
        public string BranchCode { get; set; }
    }
    public class M_MedicalRecordSub_Post
    {
        public string Question { get; set; }
        public string Result { get; set; }
    }
}
