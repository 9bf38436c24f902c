using System;

namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// What a picker page edits: the value named ValueName on ValueSource. CaptionPart completes
    /// the page title.
    /// </summary>
    public class ValuePickerParams
    {
        public ValuePickerParams(IValuePickerSource source, string valueName)
        {
            ValueSource = source;
            ValueName = valueName;
        }

        public IValuePickerSource ValueSource { get; }

        public string ValueName { get; }

        public string CaptionPart { get; set; }
    }

    /// <summary>
    /// A pick from the source's list. DoSearch(pattern, succeeded, failed) reloads the list the
    /// source returns; UseNfc lets a tag give the value through SetValueByCode.
    /// </summary>
    public class ListValuePickerParams : ValuePickerParams
    {
        public ListValuePickerParams(IListValuePickerSource source, string valueName) : base(source, valueName)
        {
        }

        public bool AllowSearch { get; set; }

        public Action<string, Action, Action<string>> DoSearch { get; set; }

        public string ExtraInfo { get; set; }

        public bool UseNfc { get; set; }
    }

    public class CatValuePickerParams : ValuePickerParams
    {
        public CatValuePickerParams(IValuePickerSource source, string valueName) : base(source, valueName)
        {
        }

        public bool OnStockOnly { get; set; }
    }

    /// <summary>
    /// A pick from the item/task tree, starting at the node InitLevel (the root when empty).
    /// </summary>
    public class TaskValuePickerParams : ValuePickerParams
    {
        /// <summary>
        /// Task picks a task; DefinedPart picks a node of the tree (its ID).
        /// </summary>
        public enum SelectionFlags { Task, DefinedPart }

        public TaskValuePickerParams(IValuePickerSource source, string valueName) : base(source, valueName)
        {
        }

        public string InitLevel { get; set; }

        public SelectionFlags SelectionFlag { get; set; }
    }

    public class DateTimeValuePickerParams : ValuePickerParams
    {
        public DateTimeValuePickerParams(IValuePickerSource source, string valueName) : base(source, valueName)
        {
        }

        /// <summary>
        /// Only the time is picked; the date of the current value is kept.
        /// </summary>
        public bool TimeOnly { get; set; }
    }
}
