/*
 * Pairs a person's ID number and name with an ID photo, held both as an IDPhoto string and as
 * Base64 text.
 */
namespace CALNELIA.Web.Areas.Regist.Models
{
    public class IdPhotoModel
    {
        public string IdNum { get; set; }
        public string IdPhotoBase64 { get; set; }
        public string Name { get; set; }
        public string IDPhoto { get; set; }
    }
}
