/*
 * Carries one face-photo record for an archive: its type, creator, creation time, the current and
 * previous ID number and plasma card, and the linked ArchiveModel. The constructor turns off the
 * inherited criteria and read-card flags.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Web.WebPages;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class RecentPhotoModel : BaseQueryModel
    {
        public RecentPhotoModel()
        {
            ShowCrteria = false;
            ShowReadCardButton = false;
        }

        public string IdNum { get; set; }
        public string PlasmaCard { get; set; }

        public Guid ArchiveId { get; set; }

        public string IDPhoto { get; set; }
        public string IDPhotoBase64 { get; set; }

        public Guid Id { get; set; }

        public DateTime Created { get; set; }

        public Guid Creator { get; set; }

        /// <summary>
        /// Builds a data URI from IDPhotoBase64, or "" when that is null or empty, always labelled
        /// image/jpg. The empty setter discards any assigned value, so the result is always
        /// derived.
        /// </summary>
        public string IdPhotoSrc
        {
            get => IDPhotoBase64.IsEmpty() ? "" : "data:image/jpg;base64," + IDPhotoBase64;
            set { }
        }

        public FaceRecordTypeEnum Type { get; set; }

        public ArchiveModel Archive { get; set; }

        public string PreIdNum { get; set; }

        public string PrePlasmaCard { get; set; }
    }
}
