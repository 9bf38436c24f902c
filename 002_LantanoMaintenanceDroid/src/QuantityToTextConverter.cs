/*
 * Formats an int as percentage text, for example 42 becomes "42%". Values of 100 or more give an
 * empty string, and negative values pass through, so -5 gives "-5%". Only the one-way conversion
 * is supported.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace Lantano.Maintenance.Droid
{
    public class QuantityToTextConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var quantity = (int)value;

            if (quantity >= 100)
                return "";

            return quantity.ToString() + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
