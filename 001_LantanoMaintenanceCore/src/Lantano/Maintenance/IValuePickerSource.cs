/*
 * Gets and sets named values for a picker; SetValueByCode reports its result through the done
 * callback instead of returning it.
 */
using System;
using System.Windows;
using Lantano.Maintenance.Core;

namespace Lantano.Maintenance
{
    public interface IValuePickerSource
    {
        object GetValue(string valueName);
        ValuePickerResult SetValue(string valueName, object value);
        
        void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done);
    }
}
