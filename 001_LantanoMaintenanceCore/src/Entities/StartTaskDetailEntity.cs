/*
 * Builds a read-only view of one maintenance task from the attributes of an XML row, joining
 * several attribute pairs into single display strings. A value picker then drives three small
 * workflows on it through GetValue and SetValue. Approval is confirmed by matching a code against
 * the candidate persons, attendance by matching a code against the required place, and a variant
 * is chosen from a list filled after construction. SetValue raises property change notifications
 * for every derived property it affects, and the IListValuePickerSource members expose the variant
 * list and its display member.
 */
using Lantano.Maintenance.Core.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class StartTaskDetailEntity : BaseEntity, IValuePickerSource, IListValuePickerSource
    {
        /// <summary>
        /// Starts empty and the constructor never fills it, so candidates must be added by the
        /// caller before an approval code can match anyone.
        /// </summary>
        public List<Person> ApprovingPersonList { get; } = new List<Person>();
        public ObservableCollection<DmsEntity> DmsList { get; } = new ObservableCollection<DmsEntity>();
        /// <summary>
        /// ID of the variant that AddVariant preselects when an item with this ID arrives.
        /// </summary>
        private readonly string lastVariant;
        /// <summary>
        /// Stays null when the row has no AttPlaceID; whether it is set alone decides if attendance
        /// is required.
        /// </summary>
        private readonly Item attendPlace;

        public StartTaskDetailEntity(XElement row, string id, bool asCoaction)
        {
            ID = id;
            AsCoaction = asCoaction;

            IsOrder = row.AttributeAsBool("IsOrder");
            TaskID = row.AttributeAsString("TaskID");
            DocNo = row.AttributeAsString("DocNo");
            Priority = row.AttributeAsString("Priority");

            // Downtime is appended only when present, e.g. a Downtime of "2 h" gives the deadline
            // text followed by ", 2 h", while an empty Downtime leaves only the deadline.
            DeadlineAndDowntime = row.AttributeAsDateTimeString("Deadline");
            StartTime = row.AttributeAsDateTimeString("StartTime");
            string s = row.AttributeAsString("Downtime");
            if (!string.IsNullOrEmpty(s))
            {
                DeadlineAndDowntime += ", " + s;
            }
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            WorkTypeAndReason = row.AttributeAsString("WorkType");
            s = row.AttributeAsString("WorkReason");
            if (!string.IsNullOrEmpty(s))
            {
                WorkTypeAndReason += ", " + s;
            }
            Who = row.AttributeAsString("Who");
            Whom = row.AttributeAsString("Whom");
            Coordinator = row.AttributeAsString("Coordinator");
            Coaction = row.AttributeAsString("Coaction");
            // Unlike Updated, Created always contains the ", " separator even when both attributes
            // are empty; Updated stays null when WhenUpdated is empty.
            Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");
            s = row.AttributeAsDateTimeString("WhenUpdated");
            if (!string.IsNullOrEmpty(s))
            {
                Updated = s + ", " + row.AttributeAsString("WhoUpdated");
            }
            UndefCat = row.AttributeAsString("UndefCat");
            DocGroup = row.AttributeAsString("DocGroup");
            Quantity = row.AttributeAsInt("Quantity");
            Info = row.AttributeAsString("Info");
            s = row.AttributeAsString("CatQty");
            // The value from StringToDouble (fallback 0) goes through Convert.ToInt32, which
            // rounds to the nearest integer, so 3.7 shows as 4 followed by the CatQtyUom text.
            if (!string.IsNullOrEmpty(s))
                CatQuantityText = String.Format("{0} {1}", Convert.ToInt32(CoreUtils.StringToDouble(s, 0)), row.AttributeAsString("CatQtyUom"));
            ApproveNeeded = row.AttributeAsBool("ApproveStart");
            IsVariant = row.AttributeAsBool("IsVariant");
            lastVariant = row.AttributeAsString("LastVariant");
            ParentCirId = row.AttributeAsString("ParentID");
            Note = row.AttributeAsString("Note");
            MeasureTo = row.AttributeAsString("MeasureTo");

            s = row.AttributeAsString("AttPlaceID");
            if (!string.IsNullOrEmpty(s))
                attendPlace = new Item(s, row.AttributeAsString("AttPlaceName"));
        }

        public string ID { get; private set; }

        public string DocNo { get; private set; }
        public string Priority { get; private set; }
        public string DeadlineAndDowntime { get; private set; }
        public string StartTime { get; private set; }
        public string CirPath { get; private set; }
        public string CirTask { get; private set; }
        public string WorkTypeAndReason { get; private set; }
        public string Who { get; private set; }
        public string Whom { get; private set; }
        public string Coordinator { get; private set; }
        public string Coaction { get; private set; }
        public string Created { get; private set; }
        public string Updated { get; private set; }
        public string UndefCat { get; private set; }
        public string DocGroup { get; private set; }
        public int Quantity { get; private set; }
        public string Info { get; private set; }
        public string CatQuantityText { get; private set; }
        public bool IsOrder { get; internal set; }
        public bool AsCoaction { get; internal set; }
        public string TaskID { get; internal set; }
        public string ParentCirId { get; private set; }
        public string Note { get; private set; }
        public string MeasureTo { get; private set; }


        #region Approving
        public bool ApproveNeeded { get; private set; }
        /// <summary>
        /// True only after SetValue has matched an approval code to a person from
        /// ApprovingPersonList.
        /// </summary>
        public bool Approved { get { return approveBy != null; } }
        public string ApproveBy
        {
            get
            {
                // Before approval this lists every candidate's name separated by ", "; after
                // approval it shows only the person who approved.
                if (approveBy == null)
                    return String.Join(", ", ApprovingPersonList.Select(p => p.Name));
                return approveBy.Name;
            }
        }

        Person approveBy;

        public string ApproveById
        {
            get
            {
                return approveBy != null ? approveBy.ID : null;
            }
        }

        #endregion Approving

        #region Attending
        public bool AttendNeeded { get { return attendPlace != null; } }
        public bool AttendConfirmed { get; private set; }
        public string AttendText
        {
            get
            {
                // Empty when no attendance is required; otherwise a prompt naming the place until
                // SetValue confirms it.
                if (attendPlace != null)
                    return !AttendConfirmed ? CoreUtils.LocalizedStrings.AttendanceNeeded + attendPlace.Name : CoreUtils.LocalizedStrings.AttendanceConfirmed;
                return string.Empty;
            }
        }
        #endregion Attending

        #region Variants
        public bool IsVariant { get; private set; }
        readonly List<Item> variantList = new List<Item>();
        public bool CanShowVariant { get { return IsVariant && variantList.Count > 0; } }
        /// <summary>
        /// Same as CanShowVariant but also excludes coaction tasks, so those can view the variant
        /// without changing it.
        /// </summary>
        public bool CanEditVariant { get { return IsVariant && variantList.Count > 0 && !AsCoaction; } }
        public Item SelectedVariant { get; set; }

        public void AddVariant(Item item)
        {
            variantList.Add(item);
            // Only the first matching item is selected, and an existing selection, including one
            // set through SetValue, is never replaced here.
            if (SelectedVariant == null && lastVariant == item.ID)
                SelectedVariant = item;
        }
        #endregion Variants

        /// <summary>
        /// Depends only on attendance; approval state does not affect readiness.
        /// </summary>
        public bool IsReady { get { return !AttendNeeded || AttendConfirmed; } }

        #region IValuePickerSource
        public object GetValue(string valueName)
        {
            // Value names are compared case-insensitively; any name other than Approval or
            // Attendance yields null.
            if (String.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
                return CoreUtils.LocalizedStrings.PersonNfcNeeded + String.Join(", ", ApprovingPersonList.Select(p => p.Name));
            if (String.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
                return CoreUtils.LocalizedStrings.LocationNfcNeeded + attendPlace.Name;
            return null;
        }

        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (String.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string code = (string)value;
                // Takes the first candidate whose BarCode equals the code exactly; a later
                // approval overwrites an earlier one.
                var p = ApprovingPersonList.FirstOrDefault(person => person.BarCode == code);
                if (p == null)
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongPersonCode);
                approveBy = p;
                // Both notifications are needed because Approved and ApproveBy are derived from
                // approveBy.
                OnPropertyChanged("Approved");
                OnPropertyChanged("ApproveBy");
            }
            else if (String.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A value that is not an Item clears the selection to null.
                SelectedVariant = value as Item;
                OnPropertyChanged("SelectedVariant");
            }
            else if (String.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string code = (string)value;
                // The code is passed through CoreUtils.CheckGuid before comparing with the place
                // ID; on mismatch AttendConfirmed keeps its previous value.
                if (attendPlace.ID != CoreUtils.CheckGuid(code))
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongLocationCode);
                AttendConfirmed = true;

                // AttendText and IsReady are derived from AttendConfirmed, so all three are
                // announced.
                OnPropertyChanged("AttendConfirmed");
                OnPropertyChanged("AttendText");
                OnPropertyChanged("IsReady");
            }
            // Unrecognized value names also reach this line and report success with an empty
            // message.
            return new ValuePickerResult(true, "");
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
            return;
        }

        #endregion IValuePickerSource

        #region IListValuePickerSource
        /// <summary>
        /// Returns the live list, so items added later through AddVariant appear in the picker;
        /// other value names yield null.
        /// </summary>
        IList IListValuePickerSource.GetItemsSource(string valueName)
        {
            if (String.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
                return variantList;
            return null;
        }

        string IListValuePickerSource.GetDisplayMemberPath(string valueName)
        {
            // Variant items are displayed through their LongName member; other value names get an
            // empty path.
            if (String.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
                return "LongName";
            return string.Empty;
        }
        #endregion IListValuePickerSource
    }
}
