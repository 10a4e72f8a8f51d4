namespace CALNELIA.Web.enums
{
    /// <summary>Action (and view) names, by their member's name.</summary>
    public enum ViewAction
    {
        Create,
    }
}
