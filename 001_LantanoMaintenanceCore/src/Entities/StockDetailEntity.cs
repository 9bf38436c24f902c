/*
 * Holds the read-only detail of a stock item built from an XML row, including a minimum balance
 * shown together with its unit of measure. LocationList starts empty, and nothing in this class
 * fills it.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System.Collections.ObjectModel;
    using System.Xml.Linq;

    public class StockDetailEntity : BaseEntity
    {
        private readonly double minBalance;

        public StockDetailEntity(XElement row, string id)
        {
            ID = id;
            Name = row.AttributeAsString("Name");
            CodeIS = row.AttributeAsString("CodeIS");
            CodeSap = row.AttributeAsString("CodeSap");
            MarkLabel = row.AttributeAsString("MarkLabel");
            SerialNo = row.AttributeAsString("SerialNo");
            GroupName = row.AttributeAsString("GroupName");
            CatDesc = row.AttributeAsString("CatDesc");
            Note = row.AttributeAsString("Note");
            NameIS = row.AttributeAsString("NameIS");
            Producer = row.AttributeAsString("Producer");
            // Kept as a number and turned into text only by MinBalanceText.
            minBalance = row.AttributeAsDouble("MinBalance");
            Uom = row.AttributeAsString("Uom");
        }

        public ObservableCollection<LocationItem> LocationList { get; } = new ObservableCollection<LocationItem>();

        /// <summary>
        /// Internal, so the unit is available inside this assembly but is not part of the public
        /// surface.
        /// </summary>
        internal string Uom { get; }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public string CodeIS { get; private set; }

        public string CodeSap { get; private set; }

        public string MarkLabel { get; private set; }

        public string SerialNo { get; private set; }

        public string GroupName { get; private set; }

        public string CatDesc { get; private set; }

        public string Note { get; private set; }

        public string NameIS { get; private set; }

        public string Producer { get; private set; }

        public string MinBalanceText
        {
            // "0.####" keeps up to four decimals and drops trailing zeros: 2.50 gives "2.5" and
            // 1.23456 gives "1.2346"; the unit follows after one space only when it is non-empty.
            get { return $"{minBalance.ToString("0.####")}{(string.IsNullOrEmpty(Uom) ? string.Empty : " " + Uom)}"; }
        }

        /// <summary>
        /// True only when both the mark label and the serial number are null or empty.
        /// </summary>
        public bool IsMarkLabelAndSerialNoEmpty
        {
            get { return string.IsNullOrEmpty(MarkLabel) && string.IsNullOrEmpty(SerialNo); }
        }
    }
}
