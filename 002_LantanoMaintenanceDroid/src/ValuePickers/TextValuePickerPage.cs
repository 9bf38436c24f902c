using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantano.Maintenance.Core;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    /// <summary>
    /// Edits a text or number; the typed text goes to the source as a string, which checks it.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.StateVisible)]
    public class TextValuePickerPage : BaseActivity
    {
        /// <summary>
        /// Handed over through a static field, as an activity is started with its type only.
        /// </summary>
        static ValuePickerParams tempParam;
        ValuePickerParams param;

        public static void PickValue(Context context, ValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(TextValuePickerPage));
        }

        public static void PickValue(Context context, IValuePickerSource source, string valueName, string captionPart)
        {
            PickValue(context, new ValuePickerParams(source, valueName) { CaptionPart = captionPart });
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            param = tempParam;
            if (param == null) { Finish(); return; }
            SetContentView(Resource.Layout.PickTextValue);
            Title = Resources.GetString(Resource.String.picker_input) + param.CaptionPart;

            // The current value may be a number (a price, a quantity); it is shown as text.
            var valueText = FindViewById<EditText>(Resource.Id.valueText);
            valueText.Text = param.ValueSource.GetValue(param.ValueName)?.ToString();

            FindViewById<Button>(Resource.Id.okButton).Click += (sender, args) =>
            {
                var result = param.ValueSource.SetValue(param.ValueName, valueText.Text);
                if (result.Success)
                {
                    DroidUtils.HideKeyboard(this);
                    Finish();
                }
                else
                    DroidUtils.OpenDialog(this, result.ErrorText, () => { });
            };

            valueText.RequestFocus();
        }
    }
}
