/*
 * Builds the connection tab: fields for site, service id, login and password, a save button that
 * verifies the connection, a logout button, and a barcode scan that verifies by a scanned id. The
 * save button is enabled only while the view model is not busy and holds all four values;
 * CanVerify recomputes this after each text change and each property change of the parent
 * activity's view model. A successful verification shows a dialog and then recreates the parent
 * activity, while a failure shows the message and re-checks the save button. The view model
 * handler is added in OnCreateView and removed in OnDestroyView.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Views;
using Lantano.Maintenance.Core.ViewModels;
using System;
using System.ComponentModel;
using System.Text;
using ZXing;
using ZXing.Mobile;

namespace Lantano.Maintenance.Droid.Views
{
    [Register("lantano.maintenance.droid.views.SettingsConnectionView")]
    public class SettingsConnectionView : BaseTabFragment
    {
        View view;
        /// <summary>
        /// Created in OnCreateView and reused by every scan started from this view.
        /// </summary>
        MobileBarcodeScanner scanner;

        public new SettingsConnectionViewModel ViewModel => (SettingsConnectionViewModel)base.ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Subscribed before the view exists, and unsubscribed in OnDestroyView; the handler
            // returns early while ParentTabActivity is null.
            ParentTabActivity.ViewModel.PropertyChanged += ViewModelPropertyChanged;
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.view_settings_connection, null);

            scanner = new MobileBarcodeScanner();

            view.FindViewById<EditText>(Resource.Id.IDServiceSite).AfterTextChanged += Edit_AfterTextChanged;
            view.FindViewById<EditText>(Resource.Id.IDServiceID).AfterTextChanged += Edit_AfterTextChanged;
            view.FindViewById<EditText>(Resource.Id.IDLogin).AfterTextChanged += Edit_AfterTextChanged;
            view.FindViewById<EditText>(Resource.Id.IDPassword).AfterTextChanged += Edit_AfterTextChanged;

            Button saveButton = view.FindViewById<Button>(Resource.Id.IDSaveButton);
            // Starts disabled; CanVerify enables it once the view model holds every value and is
            // idle.
            DroidUtils.SetButtonEnabled(ParentTabActivity, false, saveButton, Resource.Color.Theme);
            saveButton.Click += (sender, args) => {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // Disabled before verifying so a second tap cannot start another verification; the
                // failure path enables it again through CanVerify, and the success path recreates
                // the activity.
                DroidUtils.SetButtonEnabled(ParentTabActivity, false, saveButton, Resource.Color.Theme);
                DroidUtils.HideKeyboard(ParentTabActivity);
                ViewModel.Verify((s) => {
                    s = ParentTabActivity.Resources.GetString(Resource.String.CirConnectionOKCaptionPrefix) + s;
                    DroidUtils.OpenDialog(ParentTabActivity, s, () => { ParentTabActivity.Recreate(); });
                }, (s) => {
                    DroidUtils.OpenDialog(ParentTabActivity, s, () => { CanVerify(); });
                });
            };

            Button logoutButton = view.FindViewById<Button>(Resource.Id.IDLogoutButton);
            // Enabled only when a user is set; a tap disables it again before logging out.
            DroidUtils.SetButtonEnabled(ParentTabActivity, !ViewModel.IsUserEmpty, logoutButton, Resource.Color.ButtonRed);
            logoutButton.Click += (sender, args) => {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                DroidUtils.SetButtonEnabled(ParentTabActivity, false, logoutButton, Resource.Color.ButtonRed);
                DroidUtils.HideKeyboard(ParentTabActivity);
                ViewModel.Logout();
            };

            Button scanButton = view.FindViewById<Button>(Resource.Id.IDScanButton);
            scanButton.SetTextColor(ThemeSelector.TextEnabledColor);

            scanButton.Click += (sender, args) => {
                scanner.UseCustomOverlay = false;
                scanner.TopText = ParentTabActivity.Resources.GetString(Resource.String.ScanText1);
                scanner.BottomText = ParentTabActivity.Resources.GetString(Resource.String.ScanTest2);

                // The continuation may run off the UI thread, so the result is passed back through
                // RunOnUiThread; a faulted or cancelled scan yields null.
                scanner.Scan(ParentTabActivity, MobileBarcodeScanningOptions.Default).ContinueWith(t => {
                    ParentTabActivity.RunOnUiThread(() => HandleScanResult(t.IsCompletedSuccessfully ? t.Result : null));
                });
            };

            return view;
        }

        /// <summary>
        /// The view is made again each time the tab is shown, so the handler added with it goes with it.
        /// </summary>
        public override void OnDestroyView()
        {
            ParentTabActivity.ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            base.OnDestroyView();
        }

        void Edit_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            CanVerify();
        }

        void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentTabActivity == null)
                return;

            // Every property change refreshes the save, logout and scan buttons, whose states
            // depend on IsBusy and the entered values; only the busy indicator waits for an IsBusy
            // change.
            CanVerify();

            Button logoutButton = view.FindViewById<Button>(Resource.Id.IDLogoutButton);
            if (logoutButton != null)
            {
                bool enabled = !ViewModel.IsBusy && !ViewModel.IsUserEmpty;
                DroidUtils.SetButtonEnabled(ParentTabActivity, enabled, logoutButton, Resource.Color.ButtonRed);
            }

            Button scanButton = view.FindViewById<Button>(Resource.Id.IDScanButton);
            if (scanButton != null)
            {
                bool enabled = !ViewModel.IsBusy;
                DroidUtils.SetButtonEnabled(ParentTabActivity, enabled, scanButton, Resource.Color.Text);
            }

            if (e.PropertyName == "IsBusy")
            {
                ProgressBar busyIndicator = view.FindViewById<ProgressBar>(Resource.Id.IDBusyIndicator);
                if (busyIndicator != null)
                    busyIndicator.Visibility = ViewModel.IsBusy ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        void HandleScanResult(ZXing.Result result)
        {
            // A missing or empty result, which also covers a cancelled or failed scan, is ignored.
            if (result == null || string.IsNullOrEmpty(result.Text))
                return;

            // The scanned text is verified as the id; on failure the dialog closes without any
            // further step.
            ViewModel.VerifyByID(result.Text, (s) => {
                s = ParentTabActivity.Resources.GetString(Resource.String.CirConnectionOKCaptionPrefix) + s;
                DroidUtils.OpenDialog(ParentTabActivity, s, () => { ParentTabActivity.Recreate(); });
            }, (s) => {
                DroidUtils.OpenDialog(ParentTabActivity, s, () => { });
            });
        }

        private void CanVerify()
        {
            Button saveButton = view.FindViewById<Button>(Resource.Id.IDSaveButton);
            if (saveButton != null)
            {
                // The check reads the view model's values, not the text fields, so it depends on
                // the typed text having reached the view model; for example an empty password
                // keeps the button disabled.
                bool canVerify = !ViewModel.IsBusy &&
                    !string.IsNullOrEmpty(ViewModel.ServiceSite) && !string.IsNullOrEmpty(ViewModel.ServiceID) &&
                    !string.IsNullOrEmpty(ViewModel.UserLogin) && !string.IsNullOrEmpty(ViewModel.UserPassword);
                DroidUtils.SetButtonEnabled(ParentTabActivity, canVerify, saveButton, Resource.Color.Theme);
            }
        }
    }
}
