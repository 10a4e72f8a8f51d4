/*
 * Holds the reflection copier that every other conversion builds on, plus the residence and log
 * conversions. Copy lists the source's and target's properties through Properties, which keeps one
 * property per name using Depth. It then writes each readable source value into the same-named
 * target property when the value fits or can be turned into an enum.
 */
using System;
using System.Linq;
using System.Reflection;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Web.Areas.Admin.Models;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Models
{
    /// <summary>
    /// Converts between the services' DTOs and the page models. Properties with the same name and
    /// a compatible type are copied; anything else is set by hand in each method.
    /// </summary>
    public static partial class ModelTransfer
    {
        private static PropertyInfo[] Properties(Type type)
        {
            // A property hidden with `new` appears once per class; keep the most derived one.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
                .ToArray();
        }

        /// <summary>
        /// Counts the type and each of its ancestors: object gives 1, and a class derived straight
        /// from object gives 2.
        /// </summary>
        private static int Depth(Type type)
        {
            var depth = 0;
            for (var t = type; t != null; t = t.BaseType) depth++;
            return depth;
        }

        private static T Copy<T>(object source) where T : new()
        {
            if (source == null) return default(T);
            var target = new T();
            var sourceProperties = Properties(source.GetType()).Where(p => p.CanRead).ToDictionary(p => p.Name);
            // GetSetMethod() returns only public setters, so properties with a private or internal
            // setter are never written.
            foreach (var property in Properties(typeof(T)).Where(p => p.CanWrite && p.GetSetMethod() != null))
            {
                if (!sourceProperties.TryGetValue(property.Name, out var from)) continue;
                if (from.GetIndexParameters().Length > 0) continue;
                // Nullable targets are unwrapped, so an int value fits an int? property.
                var targetType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var value = from.GetValue(source);
                if (value == null)
                {
                    // A null going into a plain value type is skipped, leaving what new T() set,
                    // for example 0 for an int.
                    if (!property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null)
                        property.SetValue(target, null);
                }
                else if (targetType.IsInstanceOfType(value))
                {
                    property.SetValue(target, value);
                }
                else if (targetType.IsEnum && value is IConvertible)
                {
                    // Numbers and numeric strings become enum values: 2 or "2" gives the member
                    // numbered 2, while a non-numeric string throws FormatException. Other
                    // mismatches, such as an int going into a long, are skipped silently.
                    property.SetValue(target, System.Enum.ToObject(targetType, Convert.ToInt32(value)));
                }
            }
            return target;
        }

        public static ResidenceModel ResidenceTransfer(ResidenceDTO dto)
        {
            var model = Copy<ResidenceModel>(dto);
            // An empty ArchiveId leaves Archive as Copy set it; otherwise only the archive's Id is
            // filled.
            if (model != null && dto.ArchiveId != Guid.Empty)
            {
                model.Archive = new ArchiveModel { Id = dto.ArchiveId };
            }
            return model;
        }

        public static ResidenceDTO ResidenceTransfer(ResidenceModel model)
        {
            var dto = Copy<ResidenceDTO>(model);
            if (dto != null && model.Archive != null)
            {
                // Only the archive's Id goes back; nothing else of the archive is sent.
                dto.ArchiveId = model.Archive.Id;
            }
            return dto;
        }

        public static SysOptionLogModel SysOptionLogTransfer(SysOptionLogDto dto)
        {
            return Copy<SysOptionLogModel>(dto);
        }
    }
}
