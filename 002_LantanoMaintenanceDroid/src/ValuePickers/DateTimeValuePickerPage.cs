using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantano.Maintenance.Core;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    /// <summary>
    /// Picks a date and time, or with TimeOnly just the time on the current value's date; the
    /// source gets a DateTime.
    /// </summary>
    [Activity]
    public class DateTimeValuePickerPage : BaseActivity
    {
        /// <summary>
        /// Handed over through a static field, as an activity is started with its type only.
        /// </summary>
        static DateTimeValuePickerParams tempParam;
        DateTimeValuePickerParams param;

        public static void PickValue(Context context, DateTimeValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(DateTimeValuePickerPage));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            param = tempParam;
            if (param == null) { Finish(); return; }
            SetContentView(Resource.Layout.PickDateTimeValue);
            Title = Resources.GetString(Resource.String.picker_input) + param.CaptionPart;

            var value = (DateTime)param.ValueSource.GetValue(param.ValueName);
            var datePicker = FindViewById<DatePicker>(Resource.Id.datePicker);
            var timePicker = FindViewById<TimePicker>(Resource.Id.timePicker);
            // Android counts months from 0.
            datePicker.UpdateDate(value.Year, value.Month - 1, value.Day);
            datePicker.Visibility = param.TimeOnly ? ViewStates.Gone : ViewStates.Visible;
            timePicker.Hour = value.Hour;
            timePicker.Minute = value.Minute;

            FindViewById<Button>(Resource.Id.okButton).Click += (sender, args) =>
            {
                var result = param.ValueSource.SetValue(param.ValueName,
                    new DateTime(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth, timePicker.Hour, timePicker.Minute, 0));
                if (result.Success)
                    Finish();
                else
                    DroidUtils.OpenDialog(this, result.ErrorText, () => { });
            };
        }
    }
}
