/*
 * Adds small extension helpers: string and date formatting, numbering of sequences, lookup of
 * display text in a configuration group, XML-serializer round trips through strings, and
 * conversion of JSON /Date(ms)/ values. Each helper stands alone. The ConfigurationText overloads
 * fetch the group's list from a freshly created configuration service on every call.
 */
using CALNELIA.DTO;
using CALNELIA.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace CALNELIA.Web.Infrastructure
{
    /// <summary>
    /// 扩展类
    /// </summary>
    public static class Extentions
    {
        public const string YMD = "yyyy-MM-dd";
        public const string YMDHMS = "yyyy-MM-dd HH:mm:ss";
        public const string YMDHM = "yyyy-MM-dd HH:mm";

        public static bool NotNullOrEmpty(this string str)
        {
            return !string.IsNullOrEmpty(str);
        }

        public static string DateValue(this DateTime date, string format = YMD)
        {
            // Year 1 marks default(DateTime), so an unset date prints as an empty string rather
            // than 0001-01-01.
            if (date.Year == 1)
            {
                return "";
            }
            return date.ToString(format);
        }

        /// <summary>
        /// 成剩余的字符串末尾加上省略号
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="length">字符串长度</param>
        /// <returns></returns>
        public static string Ellipsis(this string origin, int length = 40)
        {
            if (string.IsNullOrEmpty(origin))
            {
                return string.Empty;
            }
            // The suffix is always added: with length 3, "abcdef" gives "abc...", and "ab" gives
            // "ab...".
            var charCount = Math.Min(origin.Length, length);
            return origin.Substring(0, charCount) + "...";
        }

        public static IEnumerable<ItemWithIndex<T>> ToListWithIndex<T>(this IEnumerable<T> list, int start = 0)
        {
            // Indexes are 1-based plus start, so start 10 numbers the first item 11; the
            // projection is lazy and runs again on each enumeration.
            return list.Select((item, idx) => new ItemWithIndex<T> { Item = item, Index = idx + 1 + start });
        }

        public static string ConfigurationText(this int val, string group = "")
        {
            var service = ServiceManagerFactory.CreateConfigurationService(Guid.Empty);
            var list = service.GetConfiguratuinByGroup(group);
            var text = string.Empty;
            var strVal = val.ToString();
            // The first entry whose Value equals the number's string wins, so 2 matches Value "2";
            // no match leaves the empty string.
            foreach (var item in list)
            {
                if (item.Value.Equals(strVal))
                {
                    text = item.Text; break;
                }
            }
            return text;
        }

        public static string ConfigurationText(this string val, string group = "")
        {
            var service = ServiceManagerFactory.CreateConfigurationService(Guid.Empty);
            var list = service.GetConfiguratuinByGroup(group);
            var text = string.Empty;
            var strVal = val.ToString();
            foreach (var item in list)
            {
                if (item.Value.Equals(strVal))
                {
                    text = item.Text; break;
                }
            }
            return text;
        }

        public static string WriteObject(this XmlObjectSerializer serializer, object value)
        {
            using (var ms = new MemoryStream())
            {
                // The reader shares the stream, so rewinding it after the write lets ReadToEnd
                // return the whole serialized text.
                using (var reader = new StreamReader(ms))
                {
                    serializer.WriteObject(ms, value);
                    ms.Position = 0;
                    var ret = reader.ReadToEnd();
                    return ret;
                }
            }
        }

        public static object ReadObject(this XmlObjectSerializer serializer, string value)
        {
            using (var ms = new MemoryStream())
            {
                // The text is written as UTF-8 and rewound before deserializing.
                var bs = Encoding.UTF8.GetBytes(value);
                ms.Write(bs, 0, bs.Length);
                ms.Position = 0;
                var ret = serializer.ReadObject(ms);
                return ret;
            }
        }

        /// <summary>
        /// 用于Json字符串中的日期(如：/Date(896198400000)/)转换
        /// </summary>
        /// <param name="jsonTime">json中的时间格式</param>
        /// <param name="hasTime">是否有时间</param>
        public static string ConvertJsonTime(string jsonTime, bool hasTime = true)
        {
            // Strips the wrapper and reads the milliseconds since the Unix epoch in UTC, then
            // shows them in local time. For example, /Date(896198400000)/ is 1998-05-26 16:00 UTC.
            // With hasTime false, only the date part is formatted.
            Int64 interval = Int64.Parse(jsonTime.Replace("/Date(", "").Replace(")/", ""));
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(interval).ToLocalTime();
            var val = dt.ToString(hasTime ? YMDHMS : YMD);
            return val;
        }
    }

    /// <summary>
    /// Pairs a value with its position.
    /// </summary>
    public class ItemWithIndex<T>
    {
        public T Item { get; set; }

        public int Index { get; set; }
    }
}
