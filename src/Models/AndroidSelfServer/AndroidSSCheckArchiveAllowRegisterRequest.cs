/*
 * Holds one ID number string as the whole body of a check request.
 */
namespace CALNELIA.Web.Models.AndroidSelfServer
{
    public class AndroidSSCheckArchiveAllowRegisterRequest
    {
        public string IdNum { get; set; }
    }
}
