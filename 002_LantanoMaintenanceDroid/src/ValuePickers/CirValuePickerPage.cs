/*
 * Lets the user search for a value by typed text and hand the chosen item back to a caller, on top
 * of a base activity that owns NFC tag dispatch. PickValue stores the request in a static field
 * and starts the page; OnCreate takes it over, and a tap on a result writes that item into the
 * request's value source and closes the page. Searches go through CoreUtils.SearchCir, whose
 * success callback fills a static list that the list view shows and that outlives a re-creation of
 * the activity. BaseActivity switches NFC dispatch on in OnResume and off in OnPause, and passes
 * tag intents to NfcHandleResult.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using System.Collections;
using System.Collections.Generic;
using static Android.Widget.AdapterView;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    public class BaseActivity : Activity
    {
        protected BaseActivity()
        {
        }

        /// <summary>
        /// Reads and writes the text of the IDTitle view in the current layout; before a layout
        /// with that id is set, the getter gives null and the setter does nothing.
        /// </summary>
        public string Title
        {
            get
            {
                return FindViewById<TextView>(Resource.Id.IDTitle)?.Text;
            }
            set
            {
                var t = FindViewById<TextView>(Resource.Id.IDTitle);
                if (t != null)
                    t.Text = value;
            }
        }


        internal NfcHelper Nfc { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Created in OnCreate, so OnResume, OnPause and OnNewIntent, which all use it, find it
            // set in every subclass that calls base.OnCreate first.
            Nfc = new NfcHelper(this);

            ThemeSelector.ApplyTheme(this);
        }

        protected override void OnPause()
        {
            base.OnPause();
            Nfc.DisableNfcDispatch();
        }

        protected override void OnResume()
        {
            base.OnResume();
            DroidUtils.CurrentActivity = this;

            Nfc.EnableNfcDispatch();
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Tag intents are handled only while NFC is Ready; any result other than NotTagIntent
            // goes to NfcHandleResult, which does nothing unless a subclass overrides it.
            if (Nfc.State == NfcState.Ready)
            {
                NfcResult result = Nfc.HandleIntent(intent);
                if (result != NfcResult.NotTagIntent)
                {
                    NfcHandleResult(result);
                }
            }
        }

        protected virtual void NfcHandleResult(NfcResult result)
        {
        }
    }


    [Activity(Label = "@string/CirValuePickerCaption",
    WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class CirValuePickerPage : BaseActivity
    {
        /// <summary>
        /// Static handover from PickValue to OnCreate, because StartActivity receives only the
        /// activity type and the system creates the instance.
        /// </summary>
        static ValuePickerParams tempParam;
        ValuePickerParams param;
        /// <summary>
        /// Last search result, kept static so it outlives a re-created activity; OnCreate reloads
        /// it only when a saved bundle shows that the activity was re-created.
        /// </summary>
        static IList list;

        public static void PickValue(Context context, ValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(CirValuePickerPage));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            param = tempParam;
            // After the process was restored the static handover is empty and no caller waits
            // for a value, so the picker closes.
            if (param == null) { Finish(); return; }
            SetContentView(Resource.Layout.view_CirValuePickerPage);

            ImageView searchButton = FindViewById<ImageView>(Resource.Id.IDSearchButton);

            ListView listView = FindViewById<ListView>(Resource.Id.IDCirList);

            View editText = FindViewById<EditText>(Resource.Id.IDSearchCir);

            if (bundle != null && list != null)
                LoadList(listView);


            searchButton.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;


                SearchCir();
            };

            listView.ItemClick += (sender, args) => {
                // The click position is used as an index into the same static list the adapter was
                // built from.
                param.ValueSource.SetValue(param.ValueName, list[args.Position]);
                Finish();
            };

            editText.KeyPress += (sender, args) 
                => { 
                    if (args.KeyCode == Keycode.Enter)
                    {
                        // Enter is consumed to start a search, once, on key down; all other keys
                        // go on to the text field.
                        args.Handled = true;

                        if (args.Event.Action == KeyEventActions.Down)
                            SearchCir();
                    }
                    else
                    {
                        args.Handled = false;
                    }
                };

            editText.RequestFocus();
        }

        void SearchCir()
        {
            EditText editText = FindViewById<EditText>(Resource.Id.IDSearchCir);
            ProgressBar busyIndicator = FindViewById<ProgressBar>(Resource.Id.IDBusyIndicator);
            ListView listView = FindViewById<ListView>(Resource.Id.IDCirList);

            // A blank query is ignored, and a visible busy indicator marks a search still running,
            // so a second search is not started on top of it.
            if (string.IsNullOrWhiteSpace(editText.Text) || busyIndicator.Visibility == ViewStates.Visible)
                return;

            DroidUtils.HideKeyboard(this);

            busyIndicator.Visibility = ViewStates.Visible;
            editText.ClearFocus();
            listView.RequestFocus();
            // Removing the adapter empties the list while the search runs, so old results cannot
            // be tapped in the meantime.
            listView.Adapter = null;

            CoreUtils.SearchCir(editText.Text,
                (lst) =>
                {
                    busyIndicator.Visibility = ViewStates.Gone;
                    list = lst;
                    LoadList(listView);
                },
                (s) =>
                {
                    busyIndicator.Visibility = ViewStates.Gone;
                    AlertDialog ad = new AlertDialog.Builder(this).Create();
                    ad.SetCancelable(false); // This blocks the 'BACK' button  
                    ad.SetMessage(s);
                    ad.SetButton("OK", (sender, args) =>
                    {
                        ad.Dismiss();
                    });

                    ad.Show();
                });
        }

        void LoadList(ListView listView)
        {
            listView.Adapter = new SimpleListAdapter(this, list, "Name");
        }
    }
}
