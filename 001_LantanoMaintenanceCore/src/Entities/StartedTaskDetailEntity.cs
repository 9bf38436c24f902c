/*
 * Holds the read-only detail of a started task, built once from an XML row. Several display
 * strings are combined in the constructor: deadline with downtime, work type with reason, and the
 * creation or update time with the person. The second part of each is joined with ", ", and for
 * deadline, reason and update it is added only when present. DmsList starts empty and nothing in
 * this class adds to it.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System.Collections.ObjectModel;
    using System.Xml.Linq;

    public class StartedTaskDetailEntity : BaseEntity
    {
        public StartedTaskDetailEntity(string id, XElement row)
        {
            ID = id;
            DocNo = row.AttributeAsString("DocNo");
            PriorityText = row.AttributeAsString("PriorityText");
            // Without a deadline, Deadline gets a fixed literal and DeadlineAndDowntime stays
            // null; with one, the downtime is appended only when non-empty, so deadline D and
            // downtime T give "D, T" and D alone gives "D".
            string attribute = row.AttributeAsDateTimeString("Deadline");
            if (string.IsNullOrEmpty(attribute))
            {
                Deadline = "neurčeno";
            }
            else
            {
                Deadline = attribute;
                DeadlineAndDowntime = Deadline;
                attribute = row.AttributeAsString("Downtime");
                if (!string.IsNullOrEmpty(attribute))
                {
                    DeadlineAndDowntime = DeadlineAndDowntime + ", " + attribute;
                }
            }
            StartTime = row.AttributeAsDateTimeString("StartTime");
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            // A reason is appended only when present; a reason without a work type yields text
            // that starts with ", ".
            WorkTypeAndReason = row.AttributeAsString("WorkType");
            attribute = row.AttributeAsString("WorkReason");
            if (!string.IsNullOrEmpty(attribute))
            {
                WorkTypeAndReason = WorkTypeAndReason + ", " + attribute;
            }
            Who = row.AttributeAsString("Who");
            Whom = row.AttributeAsString("Whom");
            Coaction = row.AttributeAsString("Coaction");
            // Created always joins its parts, so a row missing both gives ", "; Updated stays null
            // when WhenUpdated is absent.
            Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");
            attribute = row.AttributeAsDateTimeString("WhenUpdated");
            if (!string.IsNullOrEmpty(attribute))
            {
                Updated = attribute + ", " + row.AttributeAsString("WhoUpdated");
            }
            DocGroup = row.AttributeAsString("DocGroup");
            attribute = row.AttributeAsString("CatQty");
            if (!string.IsNullOrEmpty(attribute))
            {
                // The quantity is not rounded here: 3.5 with unit "pcs" gives "3.5 pcs" with the
                // current culture's decimal separator, and unparsable text falls back to 0.
                double catQty = CoreUtils.StringToDouble(attribute, 0.0);
                CatQuantityText = catQty + " " + row.AttributeAsString("CatQtyUom");
            }
            UndefCat = row.AttributeAsString("UndefCat");
            TaskId = row.AttributeAsString("TaskID");
            ParentId = row.AttributeAsString("ParentID");
            Info = row.AttributeAsString("Info");
            Note = row.AttributeAsString("Note");
            Quantity = row.AttributeAsInt("Quantity");
        }

        public ObservableCollection<DmsEntity> DmsList { get; } = new ObservableCollection<DmsEntity>();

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

        public string Note { get; private set; }
    }
}
