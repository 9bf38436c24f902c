/*
 * Represents one row of the stock list, read once from an XML element, showing the balance with
 * its unit and offering a command that opens the item's detail by ID.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System;
    using System.Windows.Input;
    using MvvmCross.Core.ViewModels;
    using System.Xml.Linq;

    public class StockEntity : BaseEntity
    {
        private readonly double stockBalance;
        private readonly string uom;

        public StockEntity(XElement row, Action<string> showViewModel)
        {
            string id = row.AttributeAsString("ID");
            ID = id;
            Name = row.AttributeAsString("Name");
            CodeIS = row.AttributeAsString("CodeIS");
            CodeSap = row.AttributeAsString("CodeSap");
            MarkLabel = row.AttributeAsString("MarkLabel");
            SerialNo = row.AttributeAsString("SerialNo");
            stockBalance = row.AttributeAsDouble("StockBalance");
            uom = row.AttributeAsString("Uom");
            // The local id is captured, so the command passes the ID read here.
            ShowDetailCommand = new MvxCommand(() => showViewModel(id));
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public string CodeIS { get; private set; }

        public string CodeSap { get; private set; }

        public string MarkLabel { get; private set; }

        public string SerialNo { get; private set; }

        /// <summary>
        /// Balance 12 with unit "m" gives "12 m", and with no unit just "12"; up to four decimals
        /// are kept, using the current culture's separator.
        /// </summary>
        public string StockBalanceText => $"{stockBalance.ToString("0.####")}{(string.IsNullOrEmpty(uom) ? string.Empty : " " + uom)}";

        public ICommand ShowDetailCommand { get; private set; }
    }
}
