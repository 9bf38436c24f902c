using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    /// <summary>
    /// Enters a meter reading or measurement. The source's MetricsReading gets Value and Reset
    /// once CoreUtils.CheckLastMetrics accepts the text; SetValue then tells the source.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.StateVisible)]
    public class MetricsValuePickerPage : BaseActivity
    {
        /// <summary>
        /// Handed over through a static field, as an activity is started with its type only.
        /// </summary>
        static ValuePickerParams tempParam;
        ValuePickerParams param;

        public static void PickValue(Context context, ValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(MetricsValuePickerPage));
        }

        public static void PickValue(Context context, IValuePickerSource source, string valueName)
        {
            PickValue(context, new ValuePickerParams(source, valueName));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            param = tempParam;
            if (param == null) { Finish(); return; }
            SetContentView(Resource.Layout.PickMetricsValue);
            Title = Resources.GetString(Resource.String.picker_metrics);

            var reading = (MetricsReading)param.ValueSource.GetValue(param.ValueName);
            var valueText = FindViewById<EditText>(Resource.Id.valueText);
            var resetCheck = FindViewById<CheckBox>(Resource.Id.resetCheck);
            var prevText = FindViewById<TextView>(Resource.Id.prevValueText);

            // Only a counter (not a rank reading) has a previous value to keep above, and can be reset.
            bool counter = reading.IsReading && !reading.IsRankReading;
            prevText.Text = Resources.GetString(Resource.String.picker_prev_value) + reading.PrevValue + " " + reading.Uom;
            prevText.Visibility = counter ? ViewStates.Visible : ViewStates.Gone;
            resetCheck.Visibility = counter ? ViewStates.Visible : ViewStates.Gone;
            resetCheck.Checked = reading.Reset;
            FindViewById<TextView>(Resource.Id.uomText).Text = reading.Uom;
            valueText.Text = reading.Value?.ToString();

            FindViewById<Button>(Resource.Id.okButton).Click += (sender, args) =>
            {
                CoreUtils.CheckLastMetrics(valueText.Text, reading,
                    value =>
                    {
                        reading.Value = value;
                        reading.Reset = resetCheck.Checked;
                        var result = param.ValueSource.SetValue(param.ValueName, reading);
                        if (result.Success)
                            Finish();
                        else
                            DroidUtils.OpenDialog(this, result.ErrorText, () => { });
                    },
                    s => DroidUtils.OpenDialog(this, s, () => { }));
            };

            valueText.RequestFocus();
        }
    }
}
