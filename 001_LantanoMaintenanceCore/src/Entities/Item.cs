/*
 * ID and name pair used as a picker entry, with optional extra named string values. The
 * constructors take ID and Name either from arguments or from a row's ID and Name attributes. The
 * extras come from listed attribute names or from name-value tuples.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class Item
    {
        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        internal Item(string id, string name)
        {
            ID = id;
            Name = name;
        }

        internal Item(XElement row)
        {
            ID = row.AttributeAsString("ID");
            Name = row.AttributeAsString("Name");
        }

        internal Item(XElement row, params string[] extraProperties)
            : this(row)
        {
            foreach (var prop in extraProperties)
                extras.Add(prop, row.AttributeAsString(prop));
        }

        internal Item(string id, string name, params System.Tuple<string, string>[] extraPropertiesNameValue)
            : this(id, name)
        {
            foreach (var prop in extraPropertiesNameValue)
                extras.Add(prop.Item1, prop.Item2);
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException for a name not supplied at construction.
        /// </summary>
        public string GetExtraValueAsString(string propName) { return extras[propName]; }
    }
}
