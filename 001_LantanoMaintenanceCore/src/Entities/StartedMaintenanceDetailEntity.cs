/*
 * Builds a read-only detail of one started maintenance order from an XML document, taking the
 * first row element under the root and turning its attributes into display strings. Several fields
 * join two attributes with a comma, and some fall back to fixed placeholder texts when an
 * attribute is empty.
 */
using System;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class StartedMaintenanceDetailEntity : BaseEntity
    {
        public string ID { get; private set; }
        public string DocNo { get; private set; }
        public string PriorityText { get; private set; }
        public string Deadline { get; private set; }
        public string DeadlineAndDowntime { get; private set; }
        public string StartTime { get; private set; }
        public string CirPath { get; private set; }
        public string CirTask { get; private set; }
        public string WorkTypeAndReason { get; private set; }
        public string Who { get; private set; }
        public string Whom { get; private set; }
        public string Coaction { get; private set; }
        public string Created { get; private set; }
        public string Updated { get; private set; }
        public string DocGroup { get; private set; }
        public string TaskId { get; private set; }
        public string ParentId { get; private set; }
        public string Info { get; private set; }
        public int Quantity { get; private set; }
        public string UndefCat { get; private set; }
        public string CatQuantityText { get; private set; }

        public StartedMaintenanceDetailEntity(string id, string xml)
        {
            // XDocument.Parse throws on malformed XML, so a bad response fails here before any
            // property is set.
            var row = XDocument.Parse(xml).Root.Element("row");
            this.ID = id;
            this.DocNo = row.AttributeAsString("DocNo");
            this.PriorityText = row.AttributeAsString("PriorityText");
            var attribute = row.AttributeAsDateTimeString("Deadline");
            // Without a deadline, Deadline gets a placeholder text and DeadlineAndDowntime stays
            // null; with one, Downtime is appended, so deadline D and downtime "2 h" give "D, 2
            // h".
            if (string.IsNullOrEmpty(attribute)) 
                Deadline = "neurčeno";
            else
            {
                Deadline = attribute;
                DeadlineAndDowntime = Deadline;
                attribute = row.AttributeAsString("Downtime");
                if (!string.IsNullOrEmpty(attribute))
                    DeadlineAndDowntime += ", " + attribute;
            }
            
            this.StartTime = row.AttributeAsDateTimeString("StartTime");
            this.CirPath = row.AttributeAsString("CirPath");
            this.CirTask = row.AttributeAsString("CirTask");
            this.WorkTypeAndReason = row.AttributeAsString("WorkType");
	        // WorkReason is appended only when present, so otherwise WorkTypeAndReason is just the
	        // work type.
	        attribute = row.AttributeAsString("WorkReason");
			if (!string.IsNullOrEmpty(attribute))
				this.WorkTypeAndReason += ", " + attribute;
            this.Who = row.AttributeAsString("Who");
            this.Whom = row.AttributeAsString("Whom");
            this.Coaction = row.AttributeAsString("Coaction");
            this.Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");
            // Updated stays null when the row has no update time, and the updater name is then
            // ignored.
            var updated = row.AttributeAsDateTimeString("WhenUpdated");
            if (!string.IsNullOrEmpty(updated))
                this.Updated = updated + ", " + row.AttributeAsString("WhoUpdated");
            this.DocGroup = row.AttributeAsString("DocGroup");
            var catQty = row.AttributeAsString("CatQty");
            if (!string.IsNullOrEmpty(catQty))
            {
                // Convert.ToInt32 rounds the parsed quantity to the nearest whole number, with
                // ties going to even, so "3.6" with unit "ks" gives "4 ks" and "2.5" gives "2 ks";
                // without CatQty the text stays null.
                this.CatQuantityText = Convert.ToInt32(CoreUtils.StringToDouble(catQty)).ToString() + " " + row.AttributeAsString("CatQtyUom");
            }
            this.UndefCat = row.AttributeAsString("UndefCat");
            this.TaskId = row.AttributeAsString("TaskID");
            this.ParentId = row.AttributeAsString("ParentID");
            attribute = row.AttributeAsString("Info");
            // An empty Info falls back to a fixed placeholder text, so Info is never null or
            // empty.
            if (string.IsNullOrEmpty(attribute))
                Info = "žádná data k zobrazení";
            else
                Info = attribute;
            this.Quantity = row.AttributeAsInt("Quantity");
        }
    }
}
