/*
 * Lets entities get and set values by name, and the list form also supplies the selectable items
 * and display member path for each name.
 */
using System.Collections;

namespace Lantano.Maintenance.Core
{
    public interface IValuePickerSource
    {
        object GetValue(string valueName);
        ValuePickerResult SetValue(string valueName, object value);
    }

    public interface IListValuePickerSource:IValuePickerSource
    {
        IList GetItemsSource(string valueName);
        string GetDisplayMemberPath(string valueName);
    }
}
