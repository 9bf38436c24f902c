/*
 * Stores the light/dark theme choice in Plugin.Settings under "theme_light", where a missing value
 * means dark. It supplies the matching activity theme, status and text colors, and icon tint. Init
 * copies the stored value into a static field, and ApplyTheme, every color property and
 * ApplyThemeToDrawable read only that copy. As a result, setting IsLightTheme changes nothing
 * until Init runs again.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Plugin.Settings;

namespace Lantano.Maintenance.Droid
{
    internal class ThemeSelector
    {
        /// <summary>
        /// The cached theme flag; it is false, meaning dark, until Init is called.
        /// </summary>
        static private bool isLightTheme;

        internal static void Init()
        {
            isLightTheme = IsLightTheme;
        }

        internal static bool IsLightTheme
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault("theme_light", false);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue("theme_light", value);
            }
        }

        /// <summary>
        /// Android applies a theme only to views created after SetTheme, so this must be called
        /// before the activity inflates its content.
        /// </summary>
        internal static void ApplyTheme(Activity activity)
        {
            if (isLightTheme)
            {
                activity.SetTheme(Resource.Style.AppTheme);
            }
            else
            {
                activity.SetTheme(Resource.Style.AppTheme_Dark);
            }
        }

        /// <summary>
        /// In the red, green and blue pairs, the State and Text colors swap between themes. For
        /// example, on the light theme StateRed is the pale shade and TextRed the strong one, and
        /// on the dark theme the reverse holds.
        /// </summary>
        internal static Color StateRed
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 245, 183, 177) : Color.Argb(255, 231, 76, 60);
            }
        }

        internal static Color StateGreen
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 171, 235, 198) : Color.Argb(255, 46, 204, 113);
            }
        }

        internal static Color StateBlue
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 169, 204, 227) : Color.Argb(255, 41, 128, 185);
            }
        }

        internal static Color TextRed
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 231, 76, 60) : Color.Argb(255, 245, 183, 177);
            }
        }

        internal static Color TextGreen
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 46, 204, 113) : Color.Argb(255, 171, 235, 198);
            }
        }

        internal static Color TextBlue
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 41, 128, 185) : Color.Argb(255, 169, 204, 227);
            }
        }

        /// <summary>
        /// Orange and yellow have text variants only, with a strong shade on the light theme and a
        /// pale one on the dark theme.
        /// </summary>
        internal static Color TextOrange
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 230, 126, 34) : Color.Argb(255, 245, 203, 167);
            }
        }

        internal static Color TextYellow
        {
            get
            {
                return isLightTheme ? Color.Argb(255, 241, 196, 15) : Color.Argb(255, 249, 231, 159);
            }
        }
        internal static Color TextEnabledColor
        {
            get
            {
                return isLightTheme ? Color.Black : Color.White;
            }
        }

        internal static Color TextDisabledColor => Color.Gray;

        /// <summary>
        /// On the dark theme the drawable is returned as loaded. On the light theme a mutated copy
        /// of its state is tinted black with SrcIn, so the tint does not leak into other drawables
        /// from the same resource. Null input returns null.
        /// </summary>
        internal static Drawable ApplyThemeToDrawable(Drawable drawable)
        {
            if (drawable == null) return null;
            if (!isLightTheme) return drawable;

            var d = drawable.Mutate();
            d.SetColorFilter(Color.Black, PorterDuff.Mode.SrcIn);
            return d;
        }
    }
}
