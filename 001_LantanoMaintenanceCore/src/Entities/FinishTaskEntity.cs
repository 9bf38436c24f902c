/*
 * Builds an editable model of one maintenance task being finished from the attributes of an XML
 * row, then lets picker views read and write its fields by name through GetValue, SetValue,
 * SetValueByCode and the two list-source methods. A write validates its input where needed,
 * updates the backing field or property, and raises change notifications for every computed
 * property that reads it, most of all IsReady. IsReady gathers all finish conditions (variant,
 * part, metrics, serial number, locations, reason, related tasks, approval, attendance, task
 * parts) into one flag. Apart from QuantityList, the lists are never filled here, so
 * BindSelectedVariant and CanUseVariant only work once VariantList has been filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Collections;
using System.Globalization;

namespace Lantano.Maintenance.Core.Entities
{
    /// <summary>
    /// Serves as a duration holder, a value source and a list source for pickers; each picker call
    /// names its field with a string, matched case-insensitively.
    /// </summary>
    public class FinishTaskEntity : BaseEntity, IDurationHolder, IValuePickerSource, IListValuePickerSource
    {
        /// <summary>
        /// Each attribute is read once here. Later edits go through SetValue, so no setter runs
        /// during construction and no notification is raised.
        /// </summary>
        public FinishTaskEntity(XElement row, Action<string> showViewModel)
        {
            // Both flags are get-only and copied once, so a later change in Settings does not
            // reach an entity that already exists.
            IsStockEnabled = Settings.IsStockEnabled;
            AllowNegativeStock = Settings.AllowNegativeStock;

            string id = row.AttributeAsString("ID");
            ID = id;
            // The lambda captures the local id, so the command always opens the detail for the
            // row's ID.
            ShowDetailCommand = new MvxCommand(() => showViewModel(id));
            DocNo = row.AttributeAsString("DocNo");
            IsCoaction = row.AttributeAsBool("IsCoaction");
            Priority = row.AttributeAsInt("Priority");
            PriorityText = row.AttributeAsString("PriorityText");
            Deadline = row.AttributeAsDateTimeString("Deadline");
            Downtime = row.AttributeAsString("Downtime");
            // A coaction task can never end the downtime, whatever the row says.
            CanEndDowntime = row.AttributeAsBool("CanEndDowntime") && !IsCoaction;
            fromOrder = row.AttributeAsBool("FromOrder");
            StartTime = row.AttributeAsDateTimeString("StartTime");
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            Failure = row.AttributeAsInt("Failure");
            HasCoaction = row.AttributeAsBool("HasCoaction");
            // As with CanEndDowntime, coaction tasks never need a work reason.
            IsReasonMandatory = row.AttributeAsBool("IsReasonMandatory") && !IsCoaction;
            WorkTypeChar = row.AttributeAsString("WorkTypeChar");

            string str = row.AttributeAsString("WorkTypeID");
            if (!string.IsNullOrEmpty(str))
                WorkType = new Item(str, row.AttributeAsString("WorkTypeName"));

            str = row.AttributeAsString("WorkReasonID");
            if (!string.IsNullOrEmpty(str))
                WorkReason = new Item(str, row.AttributeAsString("WorkReasonName"));

            Who = row.AttributeAsString("Who");
            Whom = row.AttributeAsString("Whom");
            Coordinator = row.AttributeAsString("Coordinator");
            Coaction = row.AttributeAsString("Coaction");
            // Created always holds the separator, even when both attributes are empty, while
            // Updated stays null when WhenUpdated is empty.
            Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");

            str = row.AttributeAsDateTimeString("WhenUpdated");
            if (!string.IsNullOrEmpty(str))
                Updated = str + ", " + row.AttributeAsString("WhoUpdated");

            DocGroup = row.AttributeAsString("DocGroup");

            // 0 means no stock task, and 1, 2 and 3 mean in, move and out. Any other non-zero
            // value makes isStockTask true with none of the three direction flags set.
            int stockTaskFlag = row.AttributeAsInt("StockTaskFlag");
            isStockTask = stockTaskFlag != 0;
            IsStockIn = stockTaskFlag == 1;
            IsStockMove = stockTaskFlag == 2;
            IsStockOut = stockTaskFlag == 3;
            isCatQuantity = row.AttributeAsBool("IsCatQuantity");
            IsUndefPart = row.AttributeAsBool("IsUndefPart");
            str = row.AttributeAsString("CatQty");

            // IsUndefStockTask reads IsUndefPart and isStockTask, so both must be assigned above
            // this line. Coaction tasks never get a CatQuantity, which leaves IsCatQuantityVisible
            // false for them.
            if (!IsCoaction && (!string.IsNullOrEmpty(str) || IsUndefStockTask))
            {
                CatQuantityMax = CoreUtils.StringToDouble(str, 1);
                // The quantity starts at its maximum, stored as a boxed double.
                CatQuantity = CatQuantityMax;
                CatQtyUom = row.AttributeAsString("CatQtyUom");
            }
            TaskId = row.AttributeAsString("TaskID");
            ParentCirId = row.AttributeAsString("ParentID");
            Info = row.AttributeAsString("Info");
            IsVariant = row.AttributeAsBool("IsVariant");
            lastVariant = row.AttributeAsString("LastVariant");
            Quantity = row.AttributeAsInt("Quantity");
            // topQuantity keeps the row's quantity. IsPartialQuantity, IsReady,
            // IsCatQuantityEditable and the zero check in SetValue compare the edited Quantity
            // against it.
            topQuantity = Quantity;
            // Steps of 10 from 0 that never pass Quantity: 25 gives 0, 10, 20, 0 gives just 0, and
            // a negative quantity gives an empty list.
            for (int i = 0; i <= Quantity; i += 10)
            {
                QuantityList.Add(i);
            }
            str = row.AttributeAsString("UndefCatID");
            if (!string.IsNullOrEmpty(str))
            {
                // The part counts as a default only for tasks from an order. This locks
                // CanChangeDefPart and changes the zero-quantity rule in SetValue.
                hadDefaultPart = fromOrder;
                DefinedPartItem = new DefinedPartEntity(str, row.AttributeAsString("UndefCatName"), row.AttributeAsBool("UndefCatHasSerialNo"), row.AttributeAsBool("UndefCatChangeLocation"));
            }

            // MetricsReadingItem is created exactly when IsMetricsReading is true. IsReady depends
            // on this, because it dereferences the item without a null check.
            IsMetricsReading = (row.AttributeAsBool("IsMetricsReading") || row.AttributeAsBool("IsMeasurement")) && !IsCoaction;
            if (IsMetricsReading)
            {
                MetricsReadingItem = new MetricsReading(row.AttributeAsString("MetricsUom"), TaskId, row.AttributeAsBool("IsMetricsReading"), row.AttributeAsBool("IsRankMetricsReadings"));
            }

            ApproveNeeded = row.AttributeAsBool("ApproveFinish");

            hasSerialNo = row.AttributeAsBool("HasSerialNo");
            canChangeLocation = row.AttributeAsBool("ChangeLocation");
            SerialNo = row.AttributeAsString("SerialNo");
            Note = row.AttributeAsString("Note");
            StornoMinutesLeft = row.AttributeAsInt("StornoMinutesLeft");

            str = row.AttributeAsString("LocationID");
            if (!string.IsNullOrEmpty(str))
            {
                // The field is assigned directly, so the setter's change tracking and
                // notifications do not run during construction.
                locationItem = new LocationItem(str, row.AttributeAsString("LocationName"), row.AttributeAsDouble("LocationAvailQty"), row.AttributeAsBool("LocationIsPersonal"));
            }

            str = row.AttributeAsString("NewLocationID");
            if (!string.IsNullOrEmpty(str))
            {
                // A new location carries no available quantity, so 0 is passed.
                NewLocationItem = new LocationItem(str, row.AttributeAsString("NewLocationName"), 0, row.AttributeAsBool("NewLocationIsPersonal"));
            }

            partCatID = row.AttributeAsString("PartCatID");
            MeasureTo = row.AttributeAsString("MeasureTo");

            str = row.AttributeAsString("AttPlaceID");
            if (!string.IsNullOrEmpty(str))
            {
                attendPlace = new Item(str, row.AttributeAsString("AttPlaceName"));
            }

            GroupByWorker = row.AttributeAsString("GroupByWorker");

            // Tasks start selected, and the entity starts unchanged.
            IsSelected = true;
            changed = false;
        }

        public List<Person> ApprovingPersonList { get; } = new List<Person>();
        public List<Item> WorkTypeList { get; } = new List<Item>();
        public List<Item> WorkReasonList { get; } = new List<Item>();
        public List<int> QuantityList { get; } = new List<int>();
        public List<VariantItem> VariantList { get; } = new List<VariantItem>();
        public List<RelatedTaskEntity> RelatedTaskList { get; } = new List<RelatedTaskEntity>();
        public ObservableCollection<RelatedTaskEntity> RelatedTaskExtList { get; } = new ObservableCollection<RelatedTaskEntity>();
        public List<Item> SerialNoList { get; } = new List<Item>();
        public List<LocationItem> NewLocationList { get; } = new List<LocationItem>();
        public List<LocationItem> LocationList { get; } = new List<LocationItem>();
        public ObservableCollection<DmsEntity> DmsList { get; } = new ObservableCollection<DmsEntity>();
        public List<TaskPartEntity> TaskPartList { get; } = new List<TaskPartEntity>();

        public string ID { get; private set; }

        public string GroupByWorker { get; private set; }

        public string DocNo { get; private set; }

        public int Priority { get; private set; }

        public string PriorityText { get; private set; }

        public string Deadline { get; private set; }

        public string StartTime { get; private set; }

        public string CirPath { get; private set; }

        /// <summary>
        /// Adds the chosen part's name after a dash, for example "path - part".
        /// </summary>
        public string CirPathExt { get { return CirPath + (DefinedPartItem != null ? " - " + DefinedPartItem.Name : ""); } }

        public string CirTask { get; private set; }

        public int Failure { get; private set; }

        public string Who { get; private set; }

        public string Whom { get; private set; }

        public string Coordinator { get; private set; }

        public string Created { get; private set; }

        public string Updated { get; private set; }

        public string DocGroup { get; private set; }

        public string TaskId { get; private set; }

        public string ParentCirId { get; private set; }

        public string Info { get; private set; }

        public string Note { get; set; }

        /// <summary>
        /// The entity counts as changed if its own flag is set or if any related task reports a
        /// change. Entries in RelatedTaskExtList are not checked.
        /// </summary>
        public bool Changed
        {
            get
            {
                return changed || RelatedTaskList.Any(r => r.Changed);
            }
        }

        public bool IsCoaction { get; private set; }

        public bool HasCoaction { get; private set; }

        public string Coaction { get; private set; }

        #region Stockman

        public bool IsStockIn { get; private set; }

        public bool IsStockMove { get; private set; }

        public bool IsStockOut { get; private set; }

        public bool IsStockInOrMove { get { return IsStockIn || IsStockMove; } }

        public bool ShowSerialNo
        {
            get
            {
                // The serial-number flag comes from one source, in this order: the chosen defined
                // part for undefined-part tasks, otherwise the selected variant when variants are
                // in use, otherwise the row's HasSerialNo. Nothing chosen yet gives false.
                return !IsCoaction && IsStockEnabled && isStockTask && (IsUndefPart ? (DefinedPartItem != null && DefinedPartItem.HasSerialNo) : (CanUseVariant ? (SelectedVariant != null && SelectedVariant.HasSerialNo) : hasSerialNo));
            }
        }

        public bool ShowLocation { get { return !IsCoaction && IsStockEnabled && isStockTask; } }

        /// <summary>
        /// Uses the same source order as ShowSerialNo, but it is not gated by IsCoaction or
        /// IsStockEnabled.
        /// </summary>
        public bool CanChangeLocation { get { return isStockTask && (IsUndefPart ? (DefinedPartItem != null && DefinedPartItem.CanChangeLocation) : (CanUseVariant ? (SelectedVariant != null && SelectedVariant.CanChangeLocation) : canChangeLocation)); } }

        /// <summary>
        /// Warns only once a catalogue ID is known. It warns when no location is chosen, or when
        /// negative stock is not allowed and the location holds less than CatQuantity. For example,
        /// AvailQty 2 with CatQuantity 3.5 warns, and a null CatQuantity counts as 0.
        /// </summary>
        public bool ShowLocationWarning { get { return (!string.IsNullOrEmpty(CatID)) ? (locationItem == null || (!AllowNegativeStock && locationItem.AvailQty < Convert.ToDouble(CatQuantity ?? 0))) : false; } }

        public string SerialNo { get; private set; }

        LocationItem locationItem;
        public LocationItem LocationItem
        {
            get
            {
                return locationItem;
            }
            set
            {
                // Another location marks the entity as changed; setting the same one again keeps
                // what was edited before.
                changed |= !ReferenceEquals(locationItem, value);
                locationItem = value;

                // IsReady and ShowLocationWarning both read locationItem, so they are re-notified
                // together with the property itself.
                OnPropertyChanged("LocationItem");
                OnPropertyChanged("IsReady");
                OnPropertyChanged("ShowLocationWarning");
            }
        }

        public LocationItem NewLocationItem { get; private set; }

        public bool IsStockEnabled { get; }

        public bool AllowNegativeStock { get; }
        #endregion

        #region SelectTasks

        bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;

                OnPropertyChanged("IsSelected");
            }
        }

        bool showSelection;
        public bool ShowSelection
        {
            get
            {
                return showSelection;
            }
            set
            {
                showSelection = value;
                OnPropertyChanged("ShowSelection");
            }
        }
        #endregion

        #region ApprovePersonalLocation

        public bool ShowApprovePersonalLocation
        {
            get
            {
                // Approval is needed only when the target location is personal and its ID differs
                // from the current user's ID.
                return NewLocationItem != null && NewLocationItem.IsPersonal && NewLocationItem.ID != Settings.UserID;
            }
        }

        /// <summary>
        /// Any change of CatQuantity, variant or defined part in SetValue resets this flag. Only a
        /// matching scan under ApprovePersonalLocation sets it.
        /// </summary>
        bool personalLocationApproved = false;
        public bool ShowApprovePersonalLocationWarning
        {
            get
            {
                // True whenever no approval has been scanned, whether or not
                // ShowApprovePersonalLocation requires one.
                return !personalLocationApproved;
            }
        }

        public string ApprovePersonalLocationText
        {
            get
            {
                return personalLocationApproved ? CoreUtils.LocalizedStrings.Confirmed : CoreUtils.LocalizedStrings.NonConfirmed;
            }
        }

        /// <summary>
        /// This class never assigns it. SetValue compares the scanned code with it by exact string
        /// equality.
        /// </summary>
        public string ApprovePersonalLocationExpectedBarCode { get; set; }

        public string LocationFilterText
        {
            get
            {
                // Empty for stock-in. Otherwise it is the filter caption plus the defined part's
                // name (empty when no part is set), plus the serial-number part only when SerialNo
                // is set.
                return !IsStockIn ? CoreUtils.LocalizedStrings.FilteredForCatInfo + DefinedPartItem?.Name + (string.IsNullOrEmpty(SerialNo) ? string.Empty : CoreUtils.LocalizedStrings.WithSerNoInfo + SerialNo) : string.Empty;
            }
        }

        #endregion

        #region Storno

        public int StornoMinutesLeft { get; private set; }

        #endregion

        #region Info

        public string MeasureTo
        {
            get; private set;
        }

        public string DowntimeCaption
        {
            get
            {
                return !CanEndDowntime ? CoreUtils.LocalizedStrings.Downtime : CoreUtils.LocalizedStrings.FinishDowntime;
            }
        }

        public string Downtime { get; private set; }

        public bool EndDowntime { get; set; }

        public bool CanEndDowntime { get; private set; }
        #endregion

        #region Approval

        public bool ApproveNeeded { get; private set; }

        Person approveBy;
        public bool Approved { get { return approveBy != null; } }

        /// <summary>
        /// Before approval this lists every possible approver's name, separated by commas. After
        /// approval it shows only the approver.
        /// </summary>
        public string ApproveBy { get { return approveBy == null ? string.Join(", ", ApprovingPersonList.Select(p => p.Name)) : approveBy.Name; } }

        public string ApproveById { get { return approveBy == null ? null : approveBy.ID; } }

        /// <summary>
        /// The current user approves automatically just by being among the approvers. If several
        /// added persons carry the user's ID, the last one added becomes approveBy.
        /// </summary>
        internal void AddApprovingPerson(Person person)
        {
            ApprovingPersonList.Add(person);

            if (Settings.UserID == person.ID)
            {
                approveBy = person;
            }
        }
        #endregion

        #region Attending

        /// <summary>
        /// Attendance is required only when the row carried an AttPlaceID.
        /// </summary>
        public bool AttendNeeded { get { return attendPlace != null; } }

        readonly Item attendPlace;

        public bool AttendConfirmed { get; private set; }

        public string AttendText
        {
            get
            {
                // Before confirmation the text names the place that has to be attended.
                return attendPlace == null ? string.Empty : (AttendConfirmed ? CoreUtils.LocalizedStrings.AttendanceConfirmed : CoreUtils.LocalizedStrings.AttendanceNeeded + attendPlace.Name);
            }
        }
        #endregion

        #region Commands

        public ICommand ShowDetailCommand { get; private set; }
        #endregion

        #region WorkType

        public Item WorkType { get; private set; }
        public Item WorkReason { get; private set; }

        public string WorkTypeChar { get; private set; }

        public bool IsReasonMandatory { get; private set; }

        public bool ShowWorkReasonWarning { get { return IsReasonMandatory && WorkReason == null; } }
        #endregion

        #region Duration

        TimeSpan duration;

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }

            set
            {
                // Every assignment marks the entity changed, even with the same value, after
                // GetCheckedDuration has adjusted it.
                duration = GetCheckedDuration(value);
                changed = true;
                OnPropertyChanged("Duration");
            }
        }

        int? price;
        public int? Price
        {
            get
            {
                return price;
            }
            set
            {
                price = value;
                changed = true;
                OnPropertyChanged("Price");
                // DurationName adds the price to its text, so it has to be re-notified.
                OnPropertyChanged("DurationName");
            }
        }
        #endregion

        #region Quantity

        public int Quantity { get; set; }

        /// <summary>
        /// True once Quantity has been lowered below the row's original amount.
        /// </summary>
        public bool IsPartialQuantity { get { return Quantity < topQuantity; } }

        readonly int topQuantity;
        #endregion

        #region Variants

        public bool IsVariant { get; private set; }

        /// <summary>
        /// Variants are used only when the list has entries, so before VariantList is filled the
        /// task acts as a non-variant task in CatID, ShowSerialNo and IsReady.
        /// </summary>
        public bool CanUseVariant { get { return !IsCoaction && IsVariant && VariantList.Count > 0; } }

        public object VariantID { get { return SelectedVariant?.ID; } }

        public VariantItem SelectedVariant { get; set; }

        readonly string lastVariant;
        #endregion

        #region LocationAndQuantity

        /// <summary>
        /// Stock-in and stock-move tasks keep their quantity fixed.
        /// </summary>
        public bool IsQuantityEditable { get { return !IsCoaction && !IsStockInOrMove; } }

        #endregion

        #region MetricsReading

        public bool IsMetricsReading { get; private set; }
        public MetricsReading MetricsReadingItem { get; private set; }
        /// <summary>
        /// Both fall back to a neutral value, null or false, when the task has no metrics reading.
        /// </summary>
        public object MetricsReadingValue { get { return MetricsReadingItem == null ? null : MetricsReadingItem.Value; } }
        public bool MetricsReadingReset { get { return MetricsReadingItem == null ? false : MetricsReadingItem.Reset; } }
        #endregion

        #region CatQuantity

        public object CatQuantity { get; set; }

        public double CatQuantityMax { get; private set; }

        public string CatQtyUom { get; private set; }

        /// <summary>
        /// ToString follows the current culture, so 2.5 may show as "2,5" followed by the unit.
        /// </summary>
        public string CatQuantityText { get { return (CatQuantity == null) ? "" : CatQuantity.ToString() + " " + CatQtyUom; } }

        public bool IsCatQuantityVisible { get { return CatQuantity != null; } }

        /// <summary>
        /// Only non-coaction stock tasks qualify. Undefined parts are always editable. Other parts
        /// need isCatQuantity, a positive maximum, and either a task not from an order or a lowered
        /// quantity. For example, with fromOrder true, topQuantity 20 and Quantity 20 the result is
        /// false, and Quantity 10 makes it true.
        /// </summary>
        public bool IsCatQuantityEditable { get { return !IsCoaction && isStockTask && (IsUndefPart ? true : ((isCatQuantity && (!fromOrder || topQuantity > Quantity)) ? CatQuantityMax > 0 : false)); } }
        #endregion

        #region RelatedTasks

        readonly bool isStockTask;
        readonly bool isCatQuantity;

        public List<RelatedTaskEntity> SelectedRelatedTaskList
        {
            get
            {
                // Takes the related tasks flagged IsRelated and combines them with
                // RelatedTaskExtList through AddRangeExt. Each get builds a fresh list, so changes
                // made to the result are not kept.
                return RelatedTaskList.Where(o => o.IsRelated).ToList().AddRangeExt(RelatedTaskExtList);
            }
        }

        public string SelectedRelatedTaskText { get { return string.Join(", ", SelectedRelatedTaskList.Select(o => o.Name)); } }

        public List<IDurationHolder> DurationSelectedRelatedTaskList
        {
            get
            {
                // Flattens each selected related task's DurationList into one list.
                return SelectedRelatedTaskList.SelectMany(e => e.DurationList).ToList();
            }
        }
        #endregion

        #region DefinedParts

        public bool IsUndefPart
        {
            get; private set;
        }

        public bool IsUndefStockTask { get { return IsUndefPart && isStockTask; } }

        /// <summary>
        /// A part that came as a default from an order cannot be swapped.
        /// </summary>
        public bool CanChangeDefPart { get { return !IsCoaction && !hadDefaultPart; } }

        public bool ShowDefPartWarning { get { return !IsCoaction && DefinedPartItem == null && isStockTask; } }

        public object DefinedPartID { get { return DefinedPartItem?.ID; } }

        readonly bool hasSerialNo;
        readonly bool canChangeLocation;
        readonly string partCatID;
        readonly bool hadDefaultPart;
        readonly bool fromOrder;

        public DefinedPartEntity DefinedPartItem { get; set; }
        #endregion

        #region Common

        public string CatID
        {
            get
            {
                // With variants in use, the ID is the selected variant's CatID, or null if none is
                // selected. Otherwise undefined parts use the chosen part's ID and all other tasks
                // use the row's PartCatID.
                return !CanUseVariant ? (IsUndefPart ? DefinedPartID?.ToString() : partCatID) : SelectedVariant?.CatID;
            }
        }

        /// <summary>
        /// Stock-in is excluded because it adds stock. For example, AvailQty 1 against a
        /// CatQuantity of 2 gives true.
        /// </summary>
        public bool IsNegativeQty { get { return IsStockEnabled && !IsStockIn && locationItem != null && locationItem.AvailQty < Convert.ToDouble(CatQuantity ?? 0); } }

        /// <summary>
        /// The IDs of the selected task parts, joined by bare commas with no spaces.
        /// </summary>
        public string TaskParts { get { return string.Join(",", TaskPartList.Where(i => i.IsSelected).Select(i => i.ID)); } }

        public bool IsReady
        {
            get
            {
                // The conditional operator binds more loosely than ||, so the whole OR chain is
                // the test, and any single blocking condition makes the task not ready. Task parts
                // block only while the quantity has not been lowered below topQuantity.
                return (CanUseVariant && SelectedVariant == null) || (IsUndefPart && DefinedPartItem == null && isStockTask)
                    || (IsMetricsReading && MetricsReadingItem.IsValueEmpty) || (ShowSerialNo && string.IsNullOrEmpty(SerialNo))
                    || (ShowLocation && (LocationItem == null || (!AllowNegativeStock && IsNegativeQty))) || (IsStockMove && (NewLocationItem == null || (ShowApprovePersonalLocation && !personalLocationApproved))) || (IsReasonMandatory && WorkReason == null)
                    || SelectedRelatedTaskList.Any(e => !e.IsReady) || (ApproveNeeded && approveBy == null) || (AttendNeeded && !AttendConfirmed) ||
                    (TaskPartList.Count > 0 && TaskPartList.Any(e => !e.IsReady) && topQuantity <= Quantity) ? false : true;
            }
        }

        /// <summary>
        /// Set by the Duration, Price and LocationItem setters and by every SetValue that gets past
        /// its checks. Changed also reads it.
        /// </summary>
        bool changed;

        public string DurationName
        {
            get
            {
                var addInfo = "";
                // For undefined parts, the tail of the part's name from its last '(' goes on a new
                // line. For example, "Filter (A12)" adds "(A12)".
                if (IsUndefPart && DefinedPartItem != null)
                {
                    int pos = DefinedPartItem.Name.LastIndexOf('(');
                    if (pos >= 0)
                        addInfo = "\r\n" + DefinedPartItem.Name.Substring(pos).Trim();
                }
                // The price, when set, follows in parentheses with a fixed suffix.
                return CirTask + addInfo + ((price.HasValue) ? (string.Format(" ({0} Kč)", price.Value)) : "");
            }
        }
        #endregion


        #region PrivateMethods

        TimeSpan GetCheckedDuration(TimeSpan value)
        {
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to even, so 20
            // s and 30 s both count as 0 and become one minute, while 90 s rounds to 2 and is kept
            // as 90 s. Negative durations are returned unchanged.
            if (Convert.ToInt32(value.TotalMinutes) == 0)
                return new TimeSpan(0, 1, 0);

            return value;
        }

        internal void BindSelectedVariant()
        {
            // The last used variant wins over the task's own ID. The loop takes the first match,
            // and with no match, or an empty VariantList, SelectedVariant is left as it was.
            string id = !string.IsNullOrEmpty(lastVariant) ? lastVariant : TaskId;
            foreach (VariantItem item in VariantList)
            {
                if (item.ID == id)
                {
                    SelectedVariant = item;
                    return;
                }
            }
        }
        #endregion

        #region PublicMethods

        /// <summary>
        /// Only externally added related tasks can be removed. The changed flag is not touched.
        /// </summary>
        public void RemoveFromRelated(RelatedTaskEntity entity)
        {
            RelatedTaskExtList.Remove(entity);
            OnPropertyChanged("SelectedRelatedTaskText");
            OnPropertyChanged("IsReady");
        }
        #endregion

        #region IValuePickerSource Members

        /// <summary>
        /// Names are matched ignoring case, and an unknown name returns null.
        /// "ApprovePersonalLocation" and "Attendance" expect NewLocationItem and attendPlace to be
        /// set, because both are dereferenced.
        /// </summary>
        public object GetValue(string valueName)
        {
            if (string.Compare(valueName, "CatQuantity", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return CatQuantity == null ? "" : CatQuantity.ToString();
            }
            if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Note;
            }
            if (string.Compare(valueName, "MetricsReading", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return MetricsReadingItem;
            }
            if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return CoreUtils.LocalizedStrings.PersonNfcNeeded + string.Join(", ", ApprovingPersonList.Select(p => p.Name));
            }
            if (string.Compare(valueName, "SerialNo", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return SerialNo;
            }
            if (string.Compare(valueName, "ApprovePersonalLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return CoreUtils.LocalizedStrings.PersonalLocation + NewLocationItem.Name;
            }
            if (string.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return CoreUtils.LocalizedStrings.LocationNfcNeeded + attendPlace.Name;
            }
            if (string.Compare(valueName, "TaskID", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return TaskId;
            }
            return null;
        }

        /// <summary>
        /// Each branch that does not return a failure falls through to the shared ending, which
        /// marks the entity changed and reports success. An unrecognised name also ends there.
        /// </summary>
        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, "CatQuantity", StringComparison.OrdinalIgnoreCase) == 0)
            {
                double CatQuantityInput;
                // The "." is swapped for the culture's decimal separator, so "2.5" still
                // parses where the separator is a comma. TryParse then uses the current culture.
                // The value must be a string, or the cast throws.
                if (!double.TryParse(((string)value).Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out CatQuantityInput))
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NaN);
                }

                // The checks run in order: negative input first, then the zero rules, then the
                // upper limit.
                if (CatQuantityInput < 0)
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NoBelow0);
                }
                else if (IsUndefPart && ((!hadDefaultPart || topQuantity == Quantity) && CatQuantityInput == 0) ||
                         !IsUndefPart && !fromOrder && topQuantity == Quantity && CatQuantityInput == 0)
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NumGreather0);
                }
                else if (!IsUndefPart && CatQuantityInput > CatQuantityMax)
                {
                    return new ValuePickerResult(false, string.Format(CoreUtils.LocalizedStrings.MaxNumValue, CatQuantityMax));
                }
                else
                {
                    CatQuantity = CatQuantityInput;
                    // A new quantity voids an earlier scan of the personal location, so it has to
                    // be approved again.
                    personalLocationApproved = false;

                    OnPropertyChanged("CatQuantityText");
                    OnPropertyChanged("ShowLocationWarning");
                    OnPropertyChanged("ShowApprovePersonalLocationWarning");
                    OnPropertyChanged("ApprovePersonalLocationText");
                    OnPropertyChanged("IsReady");
                }
            }
            else if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Note = (string)value;
                OnPropertyChanged("Note");
            }
            else if (string.Compare(valueName, "QuantityList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The value must be a boxed int. Going back to the full quantity resets
                // CatQuantity to its maximum for defined parts, and each task part receives its
                // own IsReady notification as well.
                Quantity = (int)value;
                if (Quantity == topQuantity && !IsUndefPart)
                {
                    CatQuantity = CatQuantityMax;
                }
                OnPropertyChanged("Quantity");
                OnPropertyChanged("IsCatQuantityEditable");
                OnPropertyChanged("IsReady");
                foreach (TaskPartEntity item in TaskPartList)
                {
                    item.OnPropertyChanged("IsReady");
                }
            }
            else if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SelectedVariant = value as VariantItem;
                // A new variant voids the personal-location approval and every serial number
                // gathered for the old variant.
                personalLocationApproved = false;
                SerialNoList.Clear();
                SerialNo = null;
                OnPropertyChanged("SelectedVariant");
                OnPropertyChanged("ShowSerialNo");
                OnPropertyChanged("SerialNo");
                OnPropertyChanged("CanChangeLocation");
                OnPropertyChanged("ShowApprovePersonalLocationWarning");
                OnPropertyChanged("ApprovePersonalLocationText");
                OnPropertyChanged("IsReady");

                //Nastaví default.místo
                if (ShowLocation && (IsStockIn || (!CanChangeLocation && !string.IsNullOrEmpty(CatID))))
                {
                    // The callback goes through the LocationItem setter, so change tracking and
                    // notifications happen wherever the location arrives.
                    CoreUtils.LoadDefaultLocation(CatID, SerialNo, l => LocationItem = l);
                }
                else
                {
                    LocationItem = null;
                }
            }
            else if (string.Compare(valueName, "DefinedPart", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The value must be a non-null DefinedPartEntity, because LocationItemFromFilter
                // is read from it further down.
                DefinedPartItem = value as DefinedPartEntity;
                personalLocationApproved = false;
                SerialNoList.Clear();
                SerialNo = null;
                OnPropertyChanged("DefinedPartItem");
                OnPropertyChanged("ShowDefPartWarning");
                OnPropertyChanged("CirPathExt");
                OnPropertyChanged("ShowSerialNo");
                OnPropertyChanged("SerialNo");
                OnPropertyChanged("CanChangeLocation");
                OnPropertyChanged("ShowApprovePersonalLocationWarning");
                OnPropertyChanged("ApprovePersonalLocationText");
                OnPropertyChanged("IsReady");

                //Nastaví místo dle předefinovaného místa
                if (DefinedPartItem.LocationItemFromFilter != null)
                {
                    // A location fixed by the part filter takes priority over the default lookup.
                    LocationItem = DefinedPartItem.LocationItemFromFilter;
                }
                //Nastaví default.místo
                else if (ShowLocation && (IsStockIn || (!CanChangeLocation && !string.IsNullOrEmpty(CatID))))
                {
                    CoreUtils.LoadDefaultLocation(CatID, SerialNo, loc => LocationItem = loc);
                }
                else
                {
                    LocationItem = null;
                }
            }
            else if (string.Compare(valueName, "MetricsReading", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The value is ignored and only notifications are raised, so the edit has to be
                // made already on MetricsReadingItem, the object GetValue hands out.
                OnPropertyChanged("MetricsReadingItem");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The value must be an Item, because WorkType is dereferenced. Any earlier reason
                // and the reason list are cleared.
                WorkType = value as Item;
                WorkTypeChar = WorkType.GetExtraValueAsString("FirstChar");
                WorkReason = null;
                WorkReasonList.Clear();

                OnPropertyChanged("WorkTypeChar");
                OnPropertyChanged("WorkType");
                OnPropertyChanged("WorkReason");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0)
            {
                WorkReason = value as Item;

                OnPropertyChanged("WorkReason");
                OnPropertyChanged("ShowWorkReasonWarning");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string code = (string)value;
                // The scanned code is compared with each approver's BarCode. On a miss, the early
                // return leaves approveBy and changed as they were.
                Person foundedPerson = ApprovingPersonList.FirstOrDefault(p => p.BarCode == code);
                if (foundedPerson == null)
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongPersonCode);
                }
                approveBy = foundedPerson;
                OnPropertyChanged("Approved");
                OnPropertyChanged("ApproveBy");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "SerialNo", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SerialNo = (string)value;
                OnPropertyChanged("SerialNo");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "SerialNoList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The value must be an Item. Its ID becomes the serial number.
                SerialNo = (value as Item).ID;

                // The mode argument is 0 for stock-in, 1 for stock-out and 2 otherwise, so a stock
                // move passes 2. The same default-location condition as in the variant branch is
                // passed along.
                CoreUtils.CheckLocation(CatID, LocationItem, SerialNo, ShowLocation && (IsStockIn || (!CanChangeLocation && !string.IsNullOrEmpty(CatID))), (IsStockIn ? 0 : (IsStockOut ? 1 : 2)), loc => LocationItem = loc);

                OnPropertyChanged("SerialNo");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The setter handles change tracking and the related notifications.
                LocationItem = value as LocationItem;
            }
            else if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                NewLocationItem = value as LocationItem;

                OnPropertyChanged("NewLocationItem");
                OnPropertyChanged("ShowApprovePersonalLocation");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "ApprovePersonalLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string location = (string)value;
                // Only an exact match with the expected bar code approves the location.
                if (ApprovePersonalLocationExpectedBarCode != location)
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.PersonalLocationWrongCode);
                }
                personalLocationApproved = true;
                OnPropertyChanged("ShowApprovePersonalLocationWarning");
                OnPropertyChanged("ApprovePersonalLocationText");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string location = (string)value;
                // The scanned text goes through CheckGuid before it is compared with the place ID.
                // attendPlace must exist, since its ID is read.
                if (attendPlace.ID != CoreUtils.CheckGuid(location))
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongLocationCode);
                }
                AttendConfirmed = true;
                OnPropertyChanged("AttendConfirmed");
                OnPropertyChanged("AttendText");
                OnPropertyChanged("IsReady");
            }
            else if (string.Compare(valueName, "NotifyChanged", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Only refreshes the related-task text and IsReady, yet still falls through and
                // marks the entity changed.
                OnPropertyChanged("SelectedRelatedTaskText");
                OnPropertyChanged("IsReady");
            }
            changed = true;
            return new ValuePickerResult(true, "");
        }

        /// <summary>
        /// Looks up the scanned code, normalised by CheckGuid, in the matching list and reports
        /// through done. For any other name, done is never called. NewLocation is assigned
        /// directly, while Location goes through its setter and so gets change tracking.
        /// </summary>
        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
            if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                LocationItem location = NewLocationList.FirstOrDefault(i => i.ID == CoreUtils.CheckGuid(code));
                if (location == null)
                {
                    done(new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongCode));
                    return;
                }
                NewLocationItem = location;

                OnPropertyChanged("NewLocationItem");
                OnPropertyChanged("ShowApprovePersonalLocation");
                OnPropertyChanged("IsReady");
                done(new ValuePickerResult(true, ""));
            }
            else if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                LocationItem location = LocationList.FirstOrDefault(i => i.ID == CoreUtils.CheckGuid(code));
                if (location == null)
                {
                    done(new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongCode));
                    return;
                }
                LocationItem = location;
                done(new ValuePickerResult(true, ""));
            }
        }

        #endregion

        #region IListValuePickerSource Members

        /// <summary>
        /// Returns the live lists themselves, so later changes to them show in the picker. An
        /// unknown name gives null.
        /// </summary>
        IList IListValuePickerSource.GetItemsSource(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return VariantList;
            }
            else if (string.Compare(valueName, "QuantityList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return QuantityList;
            }
            else if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WorkTypeList;
            }
            else if (string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WorkReasonList;
            }
            else if (string.Compare(valueName, "SerialNoList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return SerialNoList;
            }
            else if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return NewLocationList;
            }
            else if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return LocationList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Variants show their LongName, the quantity list gets an empty path for its plain ints,
        /// every other known list uses Name, and unknown names get an empty string.
        /// </summary>
        string IListValuePickerSource.GetDisplayMemberPath(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "LongName";
            }
            else if (string.Compare(valueName, "QuantityList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "";
            }
            else if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else if (string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else if (string.Compare(valueName, "SerialNoList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else
                return string.Empty;
        }
        #endregion
    }
}
