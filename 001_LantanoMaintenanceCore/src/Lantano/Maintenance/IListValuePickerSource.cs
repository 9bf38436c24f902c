/*
 * Extends a value picker with a list of choices for each value name and the member path used to
 * display each item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance
{
    public interface IListValuePickerSource : IValuePickerSource
    {
        IList GetItemsSource(string valueName);
        string GetDisplayMemberPath(string valueName);
    }
}
