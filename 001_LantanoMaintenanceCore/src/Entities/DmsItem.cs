/*
 * Builds a read-only record of one document item from a single XML element: the constructor reads
 * each field from an attribute of that element once, and the private setters keep the values fixed
 * afterwards.
 */
using System;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class DmsItem
    {
        public DmsItem(XElement elem)
        {
            Id          = elem.AttributeAsString("ID");
            Name        = elem.AttributeAsString("Name");
            LastUpdate  = elem.AttributeAsDateTime("LastUpdated");
            GroupName   = elem.AttributeAsString("GroupName");
            Flag        = elem.AttributeAsString("Flag");
            Size        = elem.AttributeAsInt("Size");
            FileExt     = elem.AttributeAsString("FileExt");
        }




        public string   Id                      { get; private set; }
        public string   Name                    { get; private set; }
        public DateTime LastUpdate              { get; private set; }
        /// <summary>
        /// Day and month are not zero-padded but hours and minutes are, on a 24-hour clock, so day
        /// 5, month 3, time 9:07 shows as 5.3.yyyy 09:07.
        /// </summary>
        public string   LastUpdateText          { get { return LastUpdate.ToString("d.M.yyyy HH:mm"); } }
        public int      Size                    { get; private set; }
        public string   GroupName               { get; private set; }
        public string   Flag                    { get; private set; }
        public string FileExt { get; private set; }
    }
}
