/*
 * Binding converter that turns a boolean into the drawable id for the yes or no button image; a
 * null or non-bool value makes the cast throw, and converting back is not supported.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
namespace Lantano.Maintenance.Droid
{
	public class ReadyImageConverter : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (bool)value ? Resource.Drawable.Images_button_yes : Resource.Drawable.Images_button_no;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
