namespace CALNELIA.Web.Models
{
    /// <summary>A room's queue in the calling system, as a page shows it: how many wait (QueueNumbers).</summary>
    public class CallModel
    {
        public string Queue { get; set; }
        public string Token { get; set; }
        public string MAC { get; set; }
        public int? QueueNumbers { get; set; }
        public string QueueName { get; set; }
    }
}
