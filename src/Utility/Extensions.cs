using System;
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace CALNELIA.Utility
{
    /// <summary>
    /// Permission level of an enum member (settings, configuration groups):
    /// 0 hidden, 1 normal, 2 sensitive (only users with the SensitiveSetting power).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PermissionAttribute : Attribute
    {
        public PermissionAttribute(int level) { Level = level; }
        public int Level { get; }
    }

    public static partial class Extensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>SHA1 of the UTF-8 bytes, as 40 upper-case hex digits.</summary>
        public static string EncryptSha1(this string value)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(value ?? ""));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public static long TotalMilliseconds(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        /// <summary>At least two digits: 7 gives "07".</summary>
        public static string ToD2(this int value) => value.ToString("D2");

        public static string ToDateString(this DateTime time, string format = "yyyy-MM-dd")
        {
            return time.ToString(format);
        }

        private static FieldInfo Field(System.Enum value)
        {
            return value?.GetType().GetField(value.ToString());
        }

        /// <summary>The member's [Description], or its name when it has none.</summary>
        public static string ToDescription(this System.Enum value)
        {
            if (value == null) return "";
            var attribute = Field(value)?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>Text shown for an enum member in lists (its description).</summary>
        public static string EnumValue(this System.Enum value)
        {
            return value.ToDescription();
        }

        /// <summary>The member's [Permission] level; 1 (normal) when it has none.</summary>
        public static int GetPermission(this System.Enum value)
        {
            return Field(value)?.GetCustomAttribute<PermissionAttribute>()?.Level ?? 1;
        }
    }
}
