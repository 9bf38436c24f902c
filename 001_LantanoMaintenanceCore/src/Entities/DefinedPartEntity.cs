using System;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    /// <summary>
    /// A catalogue part chosen for a task, with the quantity, serial number and location the user
    /// gives it.
    /// </summary>
    public class DefinedPartEntity : BaseEntity, IDurationHolder
    {
        readonly string balance;
        readonly string uom;
        double quantity = 1;
        string serialNo;
        LocationItem locationItem;
        TimeSpan duration;
        int? price;

        public DefinedPartEntity(string id, string name, bool hasSerialNo = false, bool canChangeLocation = false)
        {
            ID = id;
            Name = name;
            HasSerialNo = hasSerialNo;
            CanChangeLocation = canChangeLocation;
        }

        /// <summary>
        /// A catalogue search row: ID, Name, Balance (joined onto the name as in VariantItem), Uom,
        /// HasSerialNo and ChangeLocation.
        /// </summary>
        internal DefinedPartEntity(XElement row)
            : this(row.AttributeAsString("ID"), row.AttributeAsString("Name"), row.AttributeAsBool("HasSerialNo"), row.AttributeAsBool("ChangeLocation"))
        {
            balance = row.AttributeAsString("Balance");
            uom = row.AttributeAsString("Uom");
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public string LongName => Name + balance;

        public bool HasSerialNo { get; private set; }

        public bool CanChangeLocation { get; private set; }

        public bool ShowLocation => Settings.IsStockEnabled;

        /// <summary>
        /// The location the catalogue search was filtered by; the owner takes it as the part's
        /// location.
        /// </summary>
        public LocationItem LocationItemFromFilter { get; set; }

        public double Quantity
        {
            get { return quantity; }
            set
            {
                quantity = value;
                OnPropertyChanged("Quantity");
                OnPropertyChanged("QuantityWithUom");
            }
        }

        public string QuantityWithUom => quantity + (string.IsNullOrEmpty(uom) ? string.Empty : " " + uom);

        public string SerialNo
        {
            get { return serialNo; }
            set
            {
                serialNo = value;
                OnPropertyChanged("SerialNo");
            }
        }

        public LocationItem LocationItem
        {
            get { return locationItem; }
            set
            {
                locationItem = value;
                OnPropertyChanged("LocationItem");
            }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public int? Price
        {
            get { return price; }
            set
            {
                price = value;
                OnPropertyChanged("Price");
            }
        }
    }
}
