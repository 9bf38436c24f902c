/*
 * One-way binding converter that turns a boolean into a collapse or expand icon resource ID. It
 * uses black icons for the light theme and white icons otherwise.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace Lantano.Maintenance.Droid
{
    public class CollapseIconConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True selects the collapse icon and false the expand icon.
            return (bool)value 
                ? (ThemeSelector.IsLightTheme ? Resource.Drawable.collapse_black_24dp : Resource.Drawable.collapse_white_24dp) 
                : (ThemeSelector.IsLightTheme ? Resource.Drawable.expand_black_24dp : Resource.Drawable.expand_white_24dp);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
