// Stands in for WebGrease/AjaxMin (Microsoft.Ajax.Utilities), which is not served here: the
// first-commit code uses only its string extension IsNullOrWhiteSpace().
namespace Microsoft.Ajax.Utilities
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
