/*
 * Converts a bound TimeSpan to "hh:mm" text for display, and supports only this one-way direction.
 * The hh specifier is the hours component, so days are dropped: 1 day 2 h 30 min gives "02:30".
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace Lantano.Maintenance.Droid
{
    public class DurationToTextConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var duration = (TimeSpan)value;

            return duration.ToString("hh\\:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
