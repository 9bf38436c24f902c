/*
 * Item with an available quantity and a personal flag, taken either from arguments or from a row's
 * AvailQty and IsPersonal attributes.
 */
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class LocationItem : Item
    {
        private readonly string uom;

        internal LocationItem(string id, string name, double availQty, bool isPersonal)
            : base(id, name)
        {
            AvailQty = availQty;
            IsPersonal = isPersonal;
        }

        internal LocationItem(XElement row, string uom)
            : this(row)
        {
            this.uom = uom;
        }

        internal LocationItem(XElement row)
            : base(row)
        {
            AvailQty = row.AttributeAsDouble("AvailQty");
            IsPersonal = row.AttributeAsBool("IsPersonal");
        }

        public double AvailQty { get; private set; }

        /// <summary>
        /// Shows up to four decimals with no trailing zeros, e.g. 2.5 gives "2.5" and 3 gives "3".
        /// The unit follows only when it was set by the row-and-uom constructor.
        /// </summary>
        public string AvailQtyText => AvailQty.ToString("0.####") + (string.IsNullOrEmpty(uom) ? string.Empty : " " + uom);

        public bool IsPersonal { get; private set; }
    }
}
