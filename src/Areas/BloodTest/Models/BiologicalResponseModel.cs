/*
 * Carries one biological response entry for an archive: the archive and its id, an ID number, a
 * response type and date, and the creator's name, id and created time. Data only, no logic.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BiologicalResponseModel : ModelBase
    {
        public ArchiveModel Archive { set; get; }
        public Guid ArchiveId { get; set; }
        public string IdNum { get; set; }
        public BiologicalResponseEnum ResponseType { get; set; }
        public DateTime ResponseDate { get; set; }
        public DateTime Created { set; get; }
        public string Creator { set; get; }
        public Guid CreatorId { set; get; }
    }
}
