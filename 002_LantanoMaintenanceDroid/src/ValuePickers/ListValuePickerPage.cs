using System.Collections;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantano.Maintenance.Core;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    /// <summary>
    /// Picks one item of the source's list, shown through its display member. With AllowSearch
    /// the list is reloaded by DoSearch; with UseNfc a tag's text is handed to SetValueByCode.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class ListValuePickerPage : BaseActivity
    {
        /// <summary>
        /// Handed over through a static field, as an activity is started with its type only.
        /// </summary>
        static ListValuePickerParams tempParam;
        ListValuePickerParams param;
        IListValuePickerSource source;
        /// <summary>
        /// The list the adapter shows, so a click position always maps into the shown items.
        /// </summary>
        IList list;
        bool busy;

        public static void PickValue(Context context, ListValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(ListValuePickerPage));
        }

        public static void PickValue(Context context, IListValuePickerSource source, string valueName, string captionPart)
        {
            PickValue(context, new ListValuePickerParams(source, valueName) { CaptionPart = captionPart });
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            param = tempParam;
            if (param == null) { Finish(); return; }
            source = (IListValuePickerSource)param.ValueSource;
            SetContentView(Resource.Layout.PickListValue);
            Title = Resources.GetString(Resource.String.picker_select) + param.CaptionPart;

            var extraInfo = FindViewById<TextView>(Resource.Id.extraInfo);
            extraInfo.Text = param.ExtraInfo;
            extraInfo.Visibility = string.IsNullOrEmpty(param.ExtraInfo) ? ViewStates.Gone : ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.nfcHint).Visibility = param.UseNfc ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.searchLayout).Visibility = param.AllowSearch ? ViewStates.Visible : ViewStates.Gone;

            FindViewById<ImageView>(Resource.Id.searchButton).Click += (sender, args) =>
            {
                if (SingleClickHelper.Instance.IsSingleClick())
                    Search();
            };

            FindViewById<EditText>(Resource.Id.filter).KeyPress += (sender, args) =>
            {
                // Enter starts the search, once on key down; other keys go on to the text field.
                args.Handled = args.KeyCode == Keycode.Enter;
                if (args.Handled && args.Event.Action == KeyEventActions.Down)
                    Search();
            };

            FindViewById<ListView>(Resource.Id.listView).ItemClick += (sender, args) =>
            {
                if (!busy)
                    Done(source.SetValue(param.ValueName, list[args.Position]));
            };

            LoadList();
        }

        void LoadList()
        {
            list = source.GetItemsSource(param.ValueName);
            FindViewById<ListView>(Resource.Id.listView).Adapter = new SimpleListAdapter(this, list, source.GetDisplayMemberPath(param.ValueName));
        }

        void Search()
        {
            if (busy || param.DoSearch == null)
                return;

            DroidUtils.HideKeyboard(this);
            busy = true;
            var busyIndicator = FindViewById<ProgressBar>(Resource.Id.loadingIndicator);
            busyIndicator.Visibility = ViewStates.Visible;

            param.DoSearch(FindViewById<EditText>(Resource.Id.filter).Text,
                () =>
                {
                    busy = false;
                    busyIndicator.Visibility = ViewStates.Gone;
                    LoadList();
                },
                s =>
                {
                    busy = false;
                    busyIndicator.Visibility = ViewStates.Gone;
                    DroidUtils.OpenDialog(this, s, () => { });
                });
        }

        /// <summary>
        /// A refused value shows the source's error text and the page stays open.
        /// </summary>
        void Done(ValuePickerResult result)
        {
            if (result.Success)
                Finish();
            else
                DroidUtils.OpenDialog(this, result.ErrorText, () => { });
        }

        protected override void NfcHandleResult(NfcResult result)
        {
            if (!param.UseNfc)
                return;

            if (result != NfcResult.ReadSuccess)
                DroidUtils.OpenDialog(this, Resources.GetString(Resource.String.tag_not_found), () => { });
            else
                source.SetValueByCode(param.ValueName, Nfc.ReadedValue, Done);
        }
    }
}
