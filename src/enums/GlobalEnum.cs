namespace CALNELIA.Web.Enums
{
    public static class GlobalEnum
    {
        /// <summary>Powers that controllers name by their member's name.</summary>
        public enum Controllers
        {
            RegistrationView,
        }
    }
}
