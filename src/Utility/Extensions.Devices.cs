using System.Collections.Generic;
using System.Linq;

namespace CALNELIA.Utility
{
    public static partial class Extensions
    {
        /// <summary>The enum's members: value (as text) to description.</summary>
        public static Dictionary<string, string> EnumToDictionary<T>() where T : System.Enum =>
            System.Enum.GetValues(typeof(T)).Cast<System.Enum>().ToDictionary(e => System.Convert.ToInt32(e).ToString(), e => e.ToDescription());
    }
}
