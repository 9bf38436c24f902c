/*
 * Holds the editable detail of one request, filled from an XML row and edited through value
 * pickers. The constructor copies raw attributes; the priority and variant lists are filled
 * afterwards through AddPriority and AddVariant, and the person list through LoadPersonList. Raw
 * texts such as the priority name serve as display fallbacks until a matching Item is picked.
 * Pickers get lists and display paths from GetItemsSource and GetDisplayMemberPath, read values
 * through GetValue and write back through SetValue, which raises notifications and sets Changed.
 * Refresh applies a reloaded row and clears Changed.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Xml.Linq;
    using MvvmCross.Platform;
    using Services;

    public class RequestDetailEntity : BaseEntity, IValuePickerSource, IListValuePickerSource
    {
        /// <summary>
        /// Raw row values: priorityName, whom and coordinator are shown until Priority, WhomItem or
        /// CoordinatorItem is set, while priorityId and lastVariant choose the initial Priority and
        /// SelectedVariant as items are added.
        /// </summary>
        private readonly string priorityName;
        private readonly string priorityId;
        private readonly string lastVariant;
        private readonly string coordinator;
        private readonly string toleranceUom;
        private readonly string reportDocNo;
        /// <summary>
        /// Backing lists for the pickers; personList serves both the Whom and the Coordinator
        /// picker and is refilled by each successful LoadPersonList.
        /// </summary>
        private readonly List<Item> priorityList = new List<Item>();
        private readonly List<Person> personList = new List<Person>();
        private readonly List<Item> variantList = new List<Item>();
        private bool isResExternal;
        /// <summary>
        /// Not readonly because setting IsResExternal clears it.
        /// </summary>
        private string whom;

        public RequestDetailEntity(XElement row, string id)
        {
            ID = id;
            TaskID = row.AttributeAsString("TaskID");
            DocNo = row.AttributeAsString("DocNo");
            priorityName = row.AttributeAsString("Priority");
            priorityId = row.AttributeAsString("PriorityID");
            // DateTime.Now is passed as the default, so a row without a deadline shows the current
            // time.
            Deadline = row.AttributeAsDateTime("Deadline", DateTime.Now);
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");

            // Work type and reason become Items only when their ID attribute is non-empty;
            // otherwise they stay null and IsWorkType is false.
            string attribute = row.AttributeAsString("WorkTypeID");
            if (!string.IsNullOrEmpty(attribute))
            {
                WorkType = new Item(attribute, row.AttributeAsString("WorkTypeName"));
            }

            attribute = row.AttributeAsString("WorkReasonID");
            if (!string.IsNullOrEmpty(attribute))
            {
                WorkReason = new Item(attribute, row.AttributeAsString("WorkReasonName"));
            }

            whom = row.AttributeAsString("Whom");
            
            coordinator = row.AttributeAsString("Coordinator");
            // Created always joins its two parts, while Updated is set only when a WhenUpdated
            // value exists and otherwise stays null.
            Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");

            attribute = row.AttributeAsDateTimeString("WhenUpdated");
            if (!string.IsNullOrEmpty(attribute))
            {
                Updated = attribute + ", " + row.AttributeAsString("WhoUpdated");
            }

            UndefCat = row.AttributeAsString("UndefCat");
            DocGroup = row.AttributeAsString("DocGroup");
            Info = row.AttributeAsString("Info");

            attribute = row.AttributeAsString("CatQty");
            if (!string.IsNullOrEmpty(attribute))
            {
                // Unparsable text falls back to 0.0, and Convert.ToInt32 then rounds to the
                // nearest integer with halves to even: 3.7 with unit "pcs" gives "4 pcs", and 2.5
                // gives "2 pcs".
                double catQty = CoreUtils.StringToDouble(attribute, 0.0);
                CatQuantityText = $"{Convert.ToInt32(catQty)} {row.AttributeAsString("CatQtyUom")}";
            }

            State = row.AttributeAsString("State");
            // The integer is cast straight to ExternalStates, so a number with no named member
            // keeps its raw value and matches neither editable state.
            ExtState = (ExternalStates)row.AttributeAsInt("ExtState");
            // && binds tighter than ||, so editing is allowed when the state is Requested and
            // AllowTranOrder is on, or Ordered and AllowOrdTranChange is on; every other state is
            // read-only.
            AllowEdit = ExtState == ExternalStates.Requested && Settings.AllowTranOrder || ExtState == ExternalStates.Ordered && Settings.AllowOrdTranChange;
            Quantity = row.AttributeAsInt("Quantity");
            IsVariant = row.AttributeAsBool("IsVariant");
            lastVariant = row.AttributeAsString("LastVariant");
            ParentCirId = row.AttributeAsString("ParentID");
            Note = row.AttributeAsString("Note");
            ReqWho = row.AttributeAsString("ReqWho");
            ReqDeadline = row.AttributeAsDateTimeString("ReqDeadline");
            OrderedBy = row.AttributeAsString("OrderedBy");
            DoneBy = row.AttributeAsString("DoneBy");
            DoneWhen = row.AttributeAsDateTimeString("DoneWhen");
            StateTextColor = row.AttributeAsString("StateTextColor");
            Downtime = row.AttributeAsString("Downtime");
            isResExternal = row.AttributeAsBool("IsResExternal");

            attribute = row.AttributeAsString("Tolerance");
            if (!string.IsNullOrEmpty(attribute))
            {
                Tolerance = Convert.ToDouble(attribute.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }

            toleranceUom = row.AttributeAsString("ToleranceUom");
            reportDocNo = row.AttributeAsString("ReportDocNo");
        }

        public ObservableCollection<DmsEntity> DmsList { get; } = new ObservableCollection<DmsEntity>();

        public string ID { get; private set; }

        public Item Priority { get; private set; }

        public Item WhomItem { get; private set; }

        public Item CoordinatorItem { get; private set; }

        public List<Item> WorkTypeList { get; } = new List<Item>();

        public List<Item> WorkReasonList { get; } = new List<Item>();

        /// <summary>
        /// The picked item's name wins; before anything is picked, the raw attribute text from the
        /// row is shown.
        /// </summary>
        public string PriorityName => Priority?.Name ?? priorityName;

        public string DocNo { get; private set; }

        public DateTime Deadline { get; private set; }

        public string DeadlineText => Deadline.ToString("d.M.yyyy HH:mm");

        public string CirPath { get; private set; }

        public string CirTask { get; private set; }

        /// <summary>
        /// Same fallback as PriorityName, using WhomItem and the raw Whom text.
        /// </summary>
        public string Whom => WhomItem?.Name ?? whom;

        public string Coordinator => CoordinatorItem?.Name ?? coordinator;

        public string Created { get; private set; }

        public string Updated { get; private set; }

        public string UndefCat { get; private set; }

        public string DocGroup { get; private set; }

        public string Info { get; private set; }

        public string CatQuantityText { get; private set; }

        public int Quantity { get; private set; }

        public string TaskID { get; internal set; }

        public string State { get; private set; }

        public bool AllowEdit { get; private set; }

        /// <summary>
        /// Set by every SetValue call that does not return a failure, and cleared by Refresh.
        /// </summary>
        public bool Changed { get; private set; }

        public ExternalStates ExtState { get; private set; }

        public string Note { get; set; }

        public string ParentCirId { get; private set; }

        public string ReqWho { get; private set; }

        public string ReqDeadline { get; private set; }

        public string OrderedBy { get; private set; }

        public string DoneBy { get; private set; }

        public string DoneWhen { get; private set; }

        public string StateTextColor { get; private set; }

        public string Downtime { get; private set; }

        public bool IsResExternal
        {
            get
            {
                return isResExternal;
            }

            // Switching between internal and external resources drops the current assignee, both
            // WhomItem and the raw name, so Whom reads as empty; the flag also picks the filter of
            // the next LoadPersonList.
            set
            {
                isResExternal = value;
                WhomItem = null;
                whom = string.Empty;
                OnPropertyChanged("Whom");
            }
        }

        /// <summary>
        /// When true, LoadPersonList fetches coordinators, and this takes precedence over
        /// IsResExternal.
        /// </summary>
        public bool IsSelectingCoordinator { get; set; }

        public double? Tolerance { get; private set; }

        /// <summary>
        /// A null Tolerance is shown as 0 followed by the unit.
        /// </summary>
        public string ToleranceText => $"{Tolerance.GetValueOrDefault()} {toleranceUom}";

        public bool IsVariant { get; private set; }

        public bool CanShowVariant => IsVariant && variantList.Count > 0;

        /// <summary>
        /// Editing a variant needs the same conditions as showing one, plus AllowEdit.
        /// </summary>
        public bool CanEditVariant => IsVariant && variantList.Count > 0 && AllowEdit;

        public Item SelectedVariant { get; set; }

        public Item WorkType { get; private set; }

        public Item WorkReason { get; private set; }

        public bool IsWorkType => WorkType != null;

        /// <summary>
        /// Empty when the row had no ReportDocNo; otherwise the localized label directly followed
        /// by the number, with no separator added.
        /// </summary>
        public string MeasureInfo => !string.IsNullOrEmpty(reportDocNo) ? CoreUtils.LocalizedStrings.RepMeasures + reportDocNo : string.Empty;

        /// <summary>
        /// Updated keeps its previous value when the reloaded row has no WhenUpdated, while an
        /// empty Info is replaced by the localized no-data text instead of being kept empty.
        /// </summary>
        public void Refresh(XElement row)
        {
            string attribute = row.AttributeAsDateTimeString("WhenUpdated");
            if (!string.IsNullOrEmpty(attribute))
            {
                Updated = attribute + ", " + row.AttributeAsString("WhoUpdated");
            }

            attribute = row.AttributeAsString("Info");
            if (string.IsNullOrEmpty(attribute))
            {
                Info = CoreUtils.LocalizedStrings.NoDataInfo;
            }
            else
            {
                Info = attribute;
            }

            Changed = false;
            OnPropertyChanged("Updated");
            OnPropertyChanged("Info");
            OnPropertyChanged("Changed");
        }

        /// <summary>
        /// Only the first added item whose ID equals the row's PriorityID becomes Priority; later
        /// matches are listed but do not replace it, and nothing is replaced once a Priority has
        /// been set.
        /// </summary>
        public void AddPriority(Item item)
        {
            priorityList.Add(item);
            if (Priority == null && priorityId == item.ID)
            {
                Priority = item;
            }
        }

        /// <summary>
        /// Same rule as AddPriority, matched against LastVariant to preselect a variant.
        /// </summary>
        public void AddVariant(Item item)
        {
            variantList.Add(item);
            if (SelectedVariant == null && lastVariant == item.ID)
            {
                SelectedVariant = item;
            }
        }

        /// <summary>
        /// The async lambda is wrapped in an Action and invoked at once, so this method returns
        /// before loading finishes and results arrive only through the callbacks. Any exception,
        /// including one from CheckAccessibility, goes to CoreUtils.HandleException with failed and
        /// never reaches the caller.
        /// </summary>
        public void LoadPersonList(string searchPattern, Action successed, Action<string> failed)
        {
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    await service.CheckAccessibility();
                    // Coordinator selection wins over the external flag; with neither set, the
                    // standard filter is used.
                    var filterType = IsSelectingCoordinator ? Person.FilterFlag.Coordinator : isResExternal ? Person.FilterFlag.External : Person.FilterFlag.Standard;
                    IEnumerable<XElement> resources = await service.GetResourceList(filterType, searchPattern);
                    // The list is cleared only after the fetch returns, so after a failure the
                    // previous results stay available to the pickers.
                    personList.Clear();
                    foreach (XElement element in resources)
                    {
                        personList.Add(new Person(element));
                    }

                    successed();
                }
                catch (Exception ex)
                {
                    CoreUtils.HandleException(ex, failed);
                }
            })();
        }

        /// <summary>
        /// Names match case-insensitively; only Note, Deadline and Tolerance can be read, Deadline
        /// comes back boxed and Tolerance may be null, and any other name gives null.
        /// </summary>
        public object GetValue(string valueName)
        {
            if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Note;
            }

            if (string.Compare(valueName, "Deadline", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Deadline;
            }

            if (string.Compare(valueName, "Tolerance", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Tolerance;
            }

            return null;
        }

        /// <summary>
        /// Dispatches on the name case-insensitively and raises the notification of the property
        /// that shows the value, which is sometimes a derived one: Priority raises PriorityName and
        /// Deadline raises DeadlineText. Direct casts throw InvalidCastException on a value of the
        /// wrong type, while the as casts for VariantList, WorkType and WorkReason yield null. Only
        /// Tolerance can return a failure.
        /// </summary>
        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, "Priority", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Priority = (Item)value;
                OnPropertyChanged("PriorityName");
            }
            else if (string.Compare(valueName, "Whom", StringComparison.OrdinalIgnoreCase) == 0)
            {
                WhomItem = (Item)value;
                OnPropertyChanged("Whom");
            }
            else if (string.Compare(valueName, "Coordinator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                CoordinatorItem = (Item)value;
                OnPropertyChanged("Coordinator");
            }
            else if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Note = (string)value;
                OnPropertyChanged("Note");
            }
            else if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SelectedVariant = value as Item;
                OnPropertyChanged("SelectedVariant");
            }
            else if (string.Compare(valueName, "Deadline", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Deadline = (DateTime)value;
                OnPropertyChanged("DeadlineText");
            }
            else if (string.Compare(valueName, "Tolerance", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Parsing replaces a dot with the number decimal separator, as the constructor uses.
                if (!double.TryParse(((string)value).Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out double number))
                {
                    // A failed parse returns here, leaving Tolerance and Changed unchanged.
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NaN);
                }

                // Negative numbers are rejected and zero is accepted, so "-1" fails here while
                // "0.25" is stored as 0.25.
                if (number < 0.0)
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NoBelow0);
                }

                Tolerance = number;
                OnPropertyChanged("ToleranceText");
            }
            else if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Changing the work type drops the reason and empties WorkReasonList, so no reason
                // from the previous type stays selected; the list stays empty until something
                // refills it.
                WorkType = value as Item;
                WorkReason = null;
                WorkReasonList.Clear();
                OnPropertyChanged("WorkType");
                OnPropertyChanged("WorkReason");
                OnPropertyChanged("IsWorkType");
            }
            else if (string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0)
            {
                WorkReason = value as Item;
                OnPropertyChanged("WorkReason");
            }

            // Reached by every branch that did not return early, so even an unrecognised name
            // marks the entity as changed.
            Changed = true;
            OnPropertyChanged("Changed");
            return new ValuePickerResult(true, "");
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
        }

        /// <summary>
        /// Returns the backing lists themselves, so a picker sees later changes such as a reloaded
        /// personList; Whom and Coordinator both get personList, and an unknown name gives null.
        /// </summary>
        IList IListValuePickerSource.GetItemsSource(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return variantList;
            }

            if (string.Compare(valueName, "Priority", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return priorityList;
            }

            if (string.Compare(valueName, "Whom", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return personList;
            }

            if (string.Compare(valueName, "Coordinator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return personList;
            }

            if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WorkTypeList;
            }

            if (string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WorkReasonList;
            }

            return null;
        }

        /// <summary>
        /// Variants display LongName and every other known list displays Name; an unknown name
        /// returns an empty string rather than null.
        /// </summary>
        string IListValuePickerSource.GetDisplayMemberPath(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "LongName";
            }

            if (string.Compare(valueName, "Priority", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }

            if (string.Compare(valueName, "Whom", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }

            if (string.Compare(valueName, "Coordinator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }

            if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }

            return string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0 ? "Name" : string.Empty;
        }
    }
}
