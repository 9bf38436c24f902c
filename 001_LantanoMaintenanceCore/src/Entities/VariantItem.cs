/*
 * An item read from an XML row with a CatID, balance text and flags for serial numbers and
 * location changes.
 */
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    using MvvmCross.Platform;
    using Services;

    public class VariantItem : Item
    {
        private readonly string balance;
        private readonly IMmsWebService service;

        internal VariantItem(XElement row) : base(row)
        {
            service = Mvx.Resolve<IMmsWebService>();
            CatID = row.AttributeAsString("CatID");
            balance = row.AttributeAsString("Balance");
            HasSerialNo = row.AttributeAsBool("HasSerialNo");
            CanChangeLocation = row.AttributeAsBool("ChangeLocation");
        }

        public string CatID { get; private set; }

        public bool HasSerialNo { get; private set; }

        public bool CanChangeLocation { get; private set; }

        /// <summary>
        /// The balance text is appended directly with no separator, so any spacing has to come from
        /// the Balance attribute itself.
        /// </summary>
        public string LongName => Name + balance;
    }
}
