/*
 * One-way MvvmCross value converter that maps a coaction state to a drawable resource ID for a
 * binding.
 */
using MvvmCross.Platform.Converters;
using Lantano.Maintenance.Core.Entities;
using System;
using System.Globalization;

namespace Lantano.Maintenance.Droid
{
    public class CoactionImageConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int img;

            // The cast throws if the bound value is not a CoactionState.
            CoactionState state = (CoactionState)value;

            switch (state)
            {
                case CoactionState.NonConfirmed:
                    img = Resource.Drawable.circle_exclamation_blue_16dp;
                    break;
                case CoactionState.Confirmed:
                    img = Resource.Drawable.circle_exclamation_green_16dp;
                    break;
                default:
                    // Any other state yields resource ID 0 rather than an image.
                    img = 0;
                    break;
            }

            return img;
        }

        /// <summary>
        /// Conversion is one-way; binding back from the view always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
