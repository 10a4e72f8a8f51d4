namespace CALNELIA.Utility
{
    /// <summary>State shared by the site's requests.</summary>
    public static class Util
    {
        /// <summary>Set while the revisit-sample queue is being built.</summary>
        public static bool GetRevisitSample { get; set; }
    }
}
