/*
 * Holds one task that is reported together with a finished task. The constructor reads its flags
 * from a server row. The picker interface reads and writes its values by name, and the load
 * methods fill its lookup lists from the MMS service. Every picker change, and the IsRelated,
 * Duration and Price setters, set Changed. Picker changes and IsRelated also raise IsReady on the
 * owner, so a binding on the owner is told to read readiness again. Loads run in the background
 * and answer through success or failure callbacks. A location code can only be found after
 * LocationList has been loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Core.Entities
{
    /// <summary>
    /// Another task reported together with a task being finished. It reads the same row names as
    /// FinishTaskEntity and is picked by the same value names. Changes that affect readiness are
    /// passed on to the owning task.
    /// </summary>
    public class RelatedTaskEntity : BaseEntity, IDurationHolder, IValuePickerSource, IListValuePickerSource
    {
        /// <summary>
        /// Used only to raise property changes on the owning entity. It is typed as BaseEntity so
        /// that both public owner kinds fit.
        /// </summary>
        readonly BaseEntity owner;
        readonly string partCatID;
        /// <summary>
        /// True for any nonzero StockTaskFlag. It feeds IsUndefStockTask.
        /// </summary>
        readonly bool isStockTask;
        bool isRelated;
        bool taskPartVisible;
        TimeSpan duration;
        int? price;

        public RelatedTaskEntity(FinishTaskEntity owner, XElement row) : this((BaseEntity)owner, row, false)
        {
        }

        /// <summary>
        /// isAdded marks a task the user added (RelatedTaskExtList); it counts as related.
        /// </summary>
        public RelatedTaskEntity(FinishTaskEntity owner, XElement row, bool isAdded) : this((BaseEntity)owner, row, isAdded)
        {
        }

        public RelatedTaskEntity(MaintenanceFinishEntity owner, XElement row) : this((BaseEntity)owner, row, false)
        {
        }

        RelatedTaskEntity(BaseEntity owner, XElement row, bool isAdded)
        {
            this.owner = owner;
            ID = row.AttributeAsString("ID");
            Name = row.AttributeAsString("Name");
            ParentCirId = row.AttributeAsString("ParentID");
            // A task the user added counts as related whatever the row says.
            isRelated = isAdded || row.AttributeAsBool("IsRelated");
            HasTaskPart = row.AttributeAsBool("HasTaskPart");
            IsVariant = row.AttributeAsBool("IsVariant");
            // Example: a flag of 1 makes a stock-in task and 3 a stock-out task. Any other nonzero
            // value, such as 2, makes a stock task that is neither in nor out, and
            // LoadLocationList then asks with flag 2.
            int stockTaskFlag = row.AttributeAsInt("StockTaskFlag");
            isStockTask = stockTaskFlag != 0;
            IsStockIn = stockTaskFlag == 1;
            IsStockOut = stockTaskFlag == 3;
            IsUndefPart = row.AttributeAsBool("IsUndefPart");
            partCatID = row.AttributeAsString("PartCatID");
            IsReasonMandatory = row.AttributeAsBool("IsReasonMandatory");
            Quantity = row.AttributeAsInt("Quantity");
            // A row with only IsMeasurement set still gets an item, but its IsReading is false, so
            // it is not held to PrevValue.
            IsMetricsReading = row.AttributeAsBool("IsMetricsReading") || row.AttributeAsBool("IsMeasurement");
            if (IsMetricsReading)
                MetricsReadingItem = new MetricsReading(row.AttributeAsString("MetricsUom"), ID, row.AttributeAsBool("IsMetricsReading"), row.AttributeAsBool("IsRankMetricsReadings"));
        }

        /// <summary>
        /// Nothing in this class adds to it. Its selected entries feed TaskParts and
        /// QuantityByTaskParts, and any entry that is not ready blocks IsReady.
        /// </summary>
        public List<TaskPartEntity> TaskPartList { get; } = new List<TaskPartEntity>();
        public List<VariantItem> VariantList { get; } = new List<VariantItem>();
        /// <summary>
        /// An ObservableCollection, so bound lists show parts added by SetValue without a reset.
        /// </summary>
        public ObservableCollection<DefinedPartEntity> DefinedPartList { get; } = new ObservableCollection<DefinedPartEntity>();
        /// <summary>
        /// Replaced on each LoadLocationList. SetValueByCode looks up scanned codes here.
        /// </summary>
        public List<LocationItem> LocationList { get; } = new List<LocationItem>();
        /// <summary>
        /// Loaded once and then reused. LoadWorkTypeList returns at once while it has entries.
        /// </summary>
        public List<Item> WorkTypeList { get; } = new List<Item>();
        /// <summary>
        /// Cleared whenever a new work type is picked, so that the next LoadWorkReasonList fetches
        /// reasons for that type.
        /// </summary>
        public List<Item> WorkReasonList { get; } = new List<Item>();

        public string ID { get; private set; }

        public string Name { get; private set; }

        public string ParentCirId { get; private set; }

        public bool IsRelated
        {
            get { return isRelated; }
            set
            {
                isRelated = value;
                Changed = true;
                OnPropertyChanged("IsRelated");
                // The owner's summary text and readiness both depend on which tasks are related.
                owner.OnPropertyChanged("SelectedRelatedTaskText");
                owner.OnPropertyChanged("IsReady");
            }
        }

        /// <summary>
        /// Set by IsRelated, Duration, Price and every SetValue call, and never cleared here.
        /// </summary>
        public bool Changed { get; private set; }

        public bool HasTaskPart { get; private set; }

        public bool TaskPartVisible
        {
            get { return taskPartVisible; }
            set
            {
                taskPartVisible = value;
                OnPropertyChanged("TaskPartVisible");
            }
        }

        /// <summary>
        /// Comma-joined IDs of the selected parts, such as "a,c". It is an empty string when none
        /// is selected.
        /// </summary>
        public string TaskParts => string.Join(",", TaskPartList.Where(i => i.IsSelected).Select(i => i.ID));

        /// <summary>
        /// The task's quantity in proportion to its selected parts; all of it when it has no parts.
        /// </summary>
        public int QuantityByTaskParts => TaskPartList.Count == 0 ? Quantity : Quantity * TaskPartList.Count(i => i.IsSelected) / TaskPartList.Count;

        /// <summary>
        /// QuantityByTaskParts uses integer division. For example, 10 with 3 of 4 parts selected
        /// gives 30 / 4 = 7.
        /// </summary>
        public int Quantity { get; private set; }

        public bool IsStockIn { get; private set; }

        public bool IsStockOut { get; private set; }

        public bool IsUndefPart { get; private set; }

        public bool IsUndefStockTask => IsUndefPart && isStockTask;

        /// <summary>
        /// A part taken from a location with less stock than its quantity.
        /// </summary>
        public bool IsNegativeQty => Settings.IsStockEnabled && !IsStockIn && DefinedPartList.Any(p => p.LocationItem != null && p.LocationItem.AvailQty < p.Quantity);

        public bool IsVariant { get; private set; }

        public bool CanUseVariant => IsVariant && VariantList.Count > 0;

        public VariantItem SelectedVariant { get; private set; }

        /// <summary>
        /// Null when no variant is picked. The service then leaves the field out of the call.
        /// </summary>
        public object VariantID => SelectedVariant?.ID;

        /// <summary>
        /// Null when variants apply but none has been picked yet. LoadLocationList sends this as
        /// the part id.
        /// </summary>
        public string CatID => CanUseVariant ? SelectedVariant?.CatID : partCatID;

        public bool IsMetricsReading { get; private set; }

        public MetricsReading MetricsReadingItem { get; private set; }

        /// <summary>
        /// Null when the task takes no reading or nothing has been entered yet.
        /// </summary>
        public object MetricsReadingValue => MetricsReadingItem?.Value;

        public bool MetricsReadingReset => MetricsReadingItem != null && MetricsReadingItem.Reset;

        public string SerialNo { get; private set; }

        public LocationItem LocationItem { get; private set; }

        public string Note { get; private set; }

        public Item WorkType { get; private set; }

        public Item WorkReason { get; private set; }

        public bool IsReasonMandatory { get; private set; }

        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                duration = value;
                Changed = true;
                OnPropertyChanged("Duration");
            }
        }

        public int? Price
        {
            get { return price; }
            set
            {
                price = value;
                Changed = true;
                OnPropertyChanged("Price");
            }
        }

        /// <summary>
        /// The task itself when it has no defined parts, else its parts: each gets its own time.
        /// </summary>
        public IEnumerable<IDurationHolder> DurationList => DefinedPartList.Count == 0 ? new IDurationHolder[] { this } : DefinedPartList.Cast<IDurationHolder>();

        /// <summary>
        /// Not ready while any of these holds: a variant is needed but not picked; an
        /// undefined-part stock task has no defined part; a reading is empty; a reason is mandatory
        /// but missing; or a task part is not ready. MetricsReadingItem exists whenever
        /// IsMetricsReading is true, so the reading check cannot meet null.
        /// </summary>
        public bool IsReady => !((CanUseVariant && SelectedVariant == null) || (IsUndefStockTask && DefinedPartList.Count == 0)
            || (IsMetricsReading && MetricsReadingItem.IsValueEmpty) || (IsReasonMandatory && WorkReason == null)
            || TaskPartList.Any(e => !e.IsReady));

        #region Loading

        public void LoadPrevMetricsReadingsValue(Action successed, Action<string> failed)
        {
            // Needs MetricsReadingItem. On a task without a reading, the null access is caught in
            // Load and reported through failed.
            Load(async service => MetricsReadingItem.PrevValue = await service.GetLastMetrics(ID), successed, failed);
        }

        /// <summary>
        /// Reloaded each time, as it depends on the part and serial number.
        /// </summary>
        public void LoadLocationList(Action successed, Action<string> failed)
        {
            Load(async service =>
            {
                // The flag is 0 for stock-in, 1 for stock-out and 2 otherwise.
                var list = await service.GetLocationList(IsStockIn ? 0 : IsStockOut ? 1 : 2, CatID, SerialNo);
                // The list is cleared only after the answer arrives, so a failed load keeps the
                // previous locations.
                LocationList.Clear();
                LocationList.AddRange(list.Select(x => new LocationItem(x)));
            }, successed, failed);
        }

        public void LoadWorkTypeList(Action successed, Action<string> failed)
        {
            if (WorkTypeList.Count > 0)
            {
                successed();
                return;
            }
            Load(async service => WorkTypeList.AddRange((await service.GetWorkTypeList(ID)).Select(x => new Item(x, "FirstChar"))), successed, failed);
        }

        /// <summary>
        /// Reasons depend on the work type, so nothing happens until one is chosen.
        /// </summary>
        public void LoadWorkReasonList(Action successed, Action<string> failed)
        {
            // With no work type, neither callback runs.
            if (WorkType == null) return;
            if (WorkReasonList.Count > 0)
            {
                successed();
                return;
            }
            Load(async service => WorkReasonList.AddRange((await service.GetWorkReasonList(WorkType.ID, ID)).Select(x => new Item(x))), successed, failed);
        }

        void Load(Func<IMmsWebService, System.Threading.Tasks.Task> load, Action successed, Action<string> failed)
        {
            // The async lambda is started at once, so this method returns before loading ends.
            // Every exception is caught inside, because nothing awaits the lambda.
            new Action(async () =>
            {
                try
                {
                    IMmsWebService service = Mvx.Resolve<IMmsWebService>();
                    // Each load first checks that the server can be reached.
                    await service.CheckAccessibility();
                    await load(service);
                    successed();
                }
                catch (Exception ex)
                {
                    // Errors go through CoreUtils.HandleException, which also receives the failed
                    // callback.
                    CoreUtils.HandleException(ex, failed);
                }
            })();
        }
        #endregion

        #region IValuePickerSource Members

        public object GetValue(string valueName)
        {
            // Names match without regard to case, so "taskid" also returns ID.
            if (string.Compare(valueName, "MetricsReading", StringComparison.OrdinalIgnoreCase) == 0)
                return MetricsReadingItem;
            if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
                return Note;
            if (string.Compare(valueName, "TaskID", StringComparison.OrdinalIgnoreCase) == 0)
                return ID;
            return null;
        }

        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A value that is not a VariantItem clears the selection.
                SelectedVariant = value as VariantItem;
                // The location belongs to the previous part.
                LocationItem = null;
                OnPropertyChanged("SelectedVariant");
                OnPropertyChanged("LocationItem");
            }
            else if (string.Compare(valueName, "DefinedPartList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A part picked from the catalogue is added; otherwise the list was edited in place.
                var part = value as DefinedPartEntity;
                if (part != null)
                {
                    // The part takes the location its catalogue search was filtered by.
                    part.LocationItem = part.LocationItemFromFilter;
                    DefinedPartList.Add(part);
                }
                OnPropertyChanged("DefinedPartList");
            }
            else if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                LocationItem = value as LocationItem;
                OnPropertyChanged("LocationItem");
            }
            else if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A value that is not an Item clears the work type.
                WorkType = value as Item;
                // Reasons depend on the work type.
                WorkReason = null;
                WorkReasonList.Clear();
                OnPropertyChanged("WorkType");
                OnPropertyChanged("WorkReason");
            }
            else if (string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0)
            {
                WorkReason = value as Item;
                OnPropertyChanged("WorkReason");
            }
            else if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A direct cast: null is accepted, while a value that is not a string throws.
                Note = (string)value;
                OnPropertyChanged("Note");
            }
            else if (string.Compare(valueName, "SerialNo", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SerialNo = (string)value;
                OnPropertyChanged("SerialNo");
            }
            else if (string.Compare(valueName, "MetricsReading", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The picker has already changed the reading item itself, so only bindings need to
                // be told.
                OnPropertyChanged("MetricsReadingItem");
            }
            // Reached for every name, including unknown ones, so any call marks the task changed.
            Changed = true;
            OnPropertyChanged("IsReady");
            owner.OnPropertyChanged("IsReady");
            // Every name ends in success here. Failures come only from SetValueByCode.
            return new ValuePickerResult(true, "");
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
            if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                LocationItem location = LocationList.FirstOrDefault(i => i.ID == CoreUtils.CheckGuid(code));
                // An unknown code reports WrongCode without changing anything. A match goes
                // through SetValue like a picked item. Only the Location name is handled, and done
                // is called only for it.
                done(location == null ? new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongCode) : SetValue(valueName, location));
            }
        }
        #endregion

        #region IListValuePickerSource Members

        /// <summary>
        /// Names not listed here return null, and GetDisplayMemberPath then gives an empty path.
        /// </summary>
        public IList GetItemsSource(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
                return VariantList;
            if (string.Compare(valueName, "DefinedPartList", StringComparison.OrdinalIgnoreCase) == 0)
                return DefinedPartList;
            if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
                return LocationList;
            if (string.Compare(valueName, "WorkType", StringComparison.OrdinalIgnoreCase) == 0)
                return WorkTypeList;
            if (string.Compare(valueName, "WorkReason", StringComparison.OrdinalIgnoreCase) == 0)
                return WorkReasonList;
            return null;
        }

        public string GetDisplayMemberPath(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(valueName, "DefinedPartList", StringComparison.OrdinalIgnoreCase) == 0)
                return "LongName";
            // The other lists show Name, and names without a list get an empty string.
            return GetItemsSource(valueName) == null ? string.Empty : "Name";
        }
        #endregion
    }
}
