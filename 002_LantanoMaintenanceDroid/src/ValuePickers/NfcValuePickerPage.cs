using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Lantano.Maintenance.Core;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    /// <summary>
    /// Waits for a badge or place tag and hands its text to the source; the source's text for the
    /// value says whose tag is wanted. A refused tag shows the error and the page waits on.
    /// </summary>
    [Activity]
    public class NfcValuePickerPage : BaseActivity
    {
        /// <summary>
        /// Handed over through a static field, as an activity is started with its type only.
        /// </summary>
        static ValuePickerParams tempParam;
        ValuePickerParams param;

        public static void PickValue(Context context, ValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(NfcValuePickerPage));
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
            SetContentView(Resource.Layout.PickNfcValue);
            Title = param.CaptionPart;
            FindViewById<TextView>(Resource.Id.infoText).Text = param.ValueSource.GetValue(param.ValueName) as string;
        }

        protected override void NfcHandleResult(NfcResult result)
        {
            if (result != NfcResult.ReadSuccess)
            {
                DroidUtils.OpenDialog(this, Resources.GetString(Resource.String.tag_not_found), () => { });
                return;
            }

            var valueResult = param.ValueSource.SetValue(param.ValueName, Nfc.ReadedValue);
            if (valueResult.Success)
                Finish();
            else
                DroidUtils.OpenDialog(this, valueResult.ErrorText, () => { });
        }
    }
}
