using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core
{
    /// <summary>
    /// Readers of server row attributes. The server writes bools as 1/0, numbers with '.', and
    /// dates as yyyy-MM-ddTHH:mm:ss. A missing or empty attribute reads as null, false, 0 or the
    /// default date.
    /// </summary>
    public static class XElementExtensions
    {
        public static string AttributeAsString(this XElement row, string name)
        {
            return row.Attribute(name)?.Value;
        }

        public static bool AttributeAsBool(this XElement row, string name)
        {
            var value = row.AttributeAsString(name);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static int AttributeAsInt(this XElement row, string name)
        {
            var value = row.AttributeAsString(name);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static double AttributeAsDouble(this XElement row, string name)
        {
            var value = row.AttributeAsString(name);
            return string.IsNullOrEmpty(value) ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public static DateTime AttributeAsDateTime(this XElement row, string name)
        {
            return row.AttributeAsDateTime(name, default(DateTime));
        }

        public static DateTime AttributeAsDateTime(this XElement row, string name, DateTime defaultValue)
        {
            var value = row.AttributeAsString(name);
            return string.IsNullOrEmpty(value) ? defaultValue : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date as display text, e.g. "1.2.2024 10:00"; empty when the attribute is missing.
        /// </summary>
        public static string AttributeAsDateTimeString(this XElement row, string name)
        {
            var value = row.AttributeAsString(name);
            return string.IsNullOrEmpty(value) ? string.Empty : DateTime.Parse(value, CultureInfo.InvariantCulture).ToString("d.M.yyyy HH:mm");
        }

        /// <summary>
        /// Adds the items and returns the same list.
        /// </summary>
        public static List<T> AddRangeExt<T>(this List<T> list, IEnumerable<T> items)
        {
            list.AddRange(items);
            return list;
        }
    }
}
