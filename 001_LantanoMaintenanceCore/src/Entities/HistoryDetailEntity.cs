/*
 * Detail of one task history record built from a service row, mostly as display text composed in
 * the constructor. Only Note and Duration are editable through GetValue and SetValue. SetValue
 * checks a new duration against the duration first loaded, which is kept in origDuration. A
 * MetricsReading item is created when the row flags either a metrics reading or a measurement.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lantano.Maintenance.Core.Entities
{
    public class HistoryDetailEntity : BaseEntity, IValuePickerSource
    {
        /// <summary>
        /// Created empty here. The get-only properties keep the same instances for the entity's
        /// lifetime, so bindings to them stay valid.
        /// </summary>
        public ObservableCollection<DmsEntity> DmsList { get; } = new ObservableCollection<DmsEntity>();
        public List<Item> TaskPartList { get; } = new List<Item>();

        public HistoryDetailEntity(string id, bool my, XElement row)
        {
            ID = id;
            DocNo = row.AttributeAsString("DocNo");
            PriorityText = row.AttributeAsString("PriorityText");
            TaskId = row.AttributeAsString("TaskID");
            Downtime = row.AttributeAsString("Downtime");
            StartTime = row.AttributeAsDateTimeString("StartTime");

            Duration = row.AttributeAsDateTime("Duration");
            // Keeps only the hours and minutes of the loaded Duration, which become the upper
            // limit SetValue allows for a new duration.
            origDuration = new TimeSpan(Duration.Hour, Duration.Minute, 0);

            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");

            WorkTypeAndReason = row.AttributeAsString("WorkType");
            var attribute = row.AttributeAsString("WorkReason");
            // The reason is appended after a comma only when present, e.g. type "Repair" and
            // reason "Wear" give "Repair, Wear".
            if (!string.IsNullOrEmpty(attribute))
                WorkTypeAndReason = WorkTypeAndReason + ", " + attribute;
            Who = row.AttributeAsString("Who");
            Whom = row.AttributeAsString("Whom");
            Coordinator = row.AttributeAsString("Coord");
            Coaction = row.AttributeAsString("Coaction");
            IsCoaction = row.AttributeAsBool("IsCoaction");

            // Created always has the "when, who" form. Updated gets the same form only when
            // WhenUpdated is non-empty and stays null otherwise.
            Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");
            // The attribute local is reused for the update time and the category quantity.
            attribute = row.AttributeAsDateTimeString("WhenUpdated");
            if (!string.IsNullOrEmpty(attribute))
                Updated = attribute + ", " + row.AttributeAsString("WhoUpdated");

            DocGroup = row.AttributeAsString("DocGroup");
            attribute = row.AttributeAsString("CatQty");
            // The quantity text appears only when CatQty is present. It is the number parsed by
            // CoreUtils.StringToDouble, then a space and the unit, e.g. 3 and "pcs" give "3 pcs".
            if (!string.IsNullOrEmpty(attribute))
            {
                var catQty = CoreUtils.StringToDouble(attribute, 0);
                CatQuantityText = catQty.ToString() + " " + row.AttributeAsString("CatQtyUom");
            }
            // Either flag enables the reading item, but the item receives only the
            // IsMetricsReading flag, so a measurement-only row passes false there.
            IsMetricsReading = row.AttributeAsBool("IsMetricsReading") || row.AttributeAsBool("IsMeasurement");
            if (IsMetricsReading)
            {
                MetricsReadingItem = new MetricsReading(
                    row.AttributeAsString("MetricsUom"),
                    TaskId,
                    row.AttributeAsBool("IsMetricsReading"),
                    row.AttributeAsBool("IsRankMetricsReadings"))
                {
                    Value = row.AttributeAsDouble("MetricsReadings"),
                    PrevValue = row.AttributeAsDouble("MetricsReadingsPrev")
                };
            }
            UndefCat = row.AttributeAsString("UndefCat");
            ParentId = row.AttributeAsString("ParentID");
            Info = row.AttributeAsString("Info");
            Note = row.AttributeAsString("Note");
            IntState = row.AttributeAsString("IntState");
            Quantity = row.AttributeAsInt("Quantity");

            // Editing needs all three conditions: the my argument true, no IsTsitRestricted flag
            // on the row, and the AllowHistoryChange setting.
            AllowEdit = my && !row.AttributeAsBool("IsTsitRestricted") && Settings.AllowHistoryChange;
        }

        public string ID { get; private set; }
        public string DocNo { get; private set; }
        public string PriorityText { get; private set; }
        public string Downtime { get; private set; }
        public string StartTime { get; private set; }
        public DateTime Duration { get; private set; }
        public string DurationText => Duration.ToString("HH:mm");
        public string CirPath { get; private set; }
        public string CirTask { get; private set; }
        public string WorkTypeAndReason { get; private set; }
        public string Who { get; private set; }
        public string Whom { get; private set; }
        public string Coordinator { get; private set; }
        public string Coaction { get; private set; }
        public bool IsCoaction { get; private set; }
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
        public string IntState { get; private set; }
        public bool IsMetricsReading { get; private set; }
        /// <summary>
        /// Shows the note area when there is a note to read or one may be written.
        /// </summary>
        public bool ShowNote => !string.IsNullOrEmpty(Note) || AllowEdit;
        public bool AllowEdit { get; private set; }

        public bool Changed { get; internal set; }
        public MetricsReading MetricsReadingItem { get; private set; }

        /// <summary>
        /// Set once in the constructor and not changed by SetValue, so repeated edits are always
        /// measured against the loaded duration.
        /// </summary>
        TimeSpan origDuration;

        #region IValuePickerSource

        public object GetValue(string valueName)
        {
            if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
                return Note;
            if (string.Compare(valueName, "Duration", StringComparison.OrdinalIgnoreCase) == 0)
                return Duration;
            return null;
        }

        /// <summary>
        /// Names match case-insensitively. A rejected duration returns a failure before Changed is
        /// set, while accepted values and unknown names mark the entity changed.
        /// </summary>
        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Note = (string)value;
                OnPropertyChanged(nameof(Note));
            }
            else if (string.Compare(valueName, "Duration", StringComparison.OrdinalIgnoreCase) == 0)
            {
                var dt = (DateTime)value;
                // Only the time of day of the picked value counts. With 01:30 loaded (90 minutes),
                // 02:00 is refused as larger, 00:00 is refused as zero, and 00:45 is accepted.
                var newDuration = new TimeSpan(dt.Hour, dt.Minute, 0);
                if (newDuration.TotalMinutes > origDuration.TotalMinutes)
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.LoverNewValue);
                if (newDuration.TotalMinutes == 0)
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NewValueGreater0);
                Duration = dt;
                // Only DurationText is notified, so listeners of Duration itself get no event.
                OnPropertyChanged(nameof(DurationText));
            }
            Changed = true;
            OnPropertyChanged(nameof(Changed));
            return new ValuePickerResult(true, "");
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
        }
        #endregion IValuePickerSource
    }
}
