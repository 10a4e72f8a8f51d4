/*
 * Joins strings with a one-character separator: "a", "b" and ',' give "a,b".
 */
using System.Collections.Generic;

namespace CALNELIA.Utility
{
    public static partial class Extensions
    {
        public static string Join(this IEnumerable<string> values, char separator) => string.Join(separator.ToString(), values);
    }
}
