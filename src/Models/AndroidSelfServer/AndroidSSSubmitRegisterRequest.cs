/*
 * Carries an ID number, a scene photo and a face grade, each sent as a string.
 */
namespace CALNELIA.Web.Models.AndroidSelfServer
{
    public class AndroidSSSubmitRegisterRequest
    {
        public string IdNum { get; set; }
        public string ScenePhoto { get; set; }
        public string FaceGrade { get; set; }
    }
}
