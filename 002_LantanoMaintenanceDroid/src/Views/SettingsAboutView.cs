/*
 * Builds the about and settings tab of the parent tab activity: it fills the fixed application
 * texts and version, and wires the NFC upload button, the theme and notification checkboxes and
 * the update download button. The upload area is hidden when the device lacks NFC or no user is
 * set. Downloading an update first checks the storage write permission on API 23 and later; when
 * the permission has to be asked for, OnRequestPermissionsResult resumes the download after a
 * grant. DownloadNewVersion fetches the package unless it is already present, registers it with
 * the system DownloadManager and hands it to the package installer through OpenNewVersion.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Lantano.Maintenance.Droid.Views
{
    [Register("lantano.maintenance.droid.views.SettingsAboutView")]
    public class SettingsAboutView : BaseTabFragment
    {
        View view;

        public new SettingsAboutViewModel ViewModel => (SettingsAboutViewModel)base.ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = this.BindingInflate(Resource.Layout.view_settings_about, null);

            TextView tAppName = view.FindViewById<TextView>(Resource.Id.IDAppName);
            TextView tAppDesc = view.FindViewById<TextView>(Resource.Id.IDAppDesc);
            TextView tAppCopyright = view.FindViewById<TextView>(Resource.Id.IDAppCopyright);
            TextView tAppVersion = view.FindViewById<TextView>(Resource.Id.IDAppVersion);
            TextView tAppWeb = view.FindViewById<TextView>(Resource.Id.IDAppWeb);
            TextView tAppEmail = view.FindViewById<TextView>(Resource.Id.IDAppEmail);
            Button uploadButton = view.FindViewById<Button>(Resource.Id.IDUploadButton);
            LinearLayout nfcBinding = view.FindViewById<LinearLayout>(Resource.Id.IDNfcBinding);
            CheckBox userInterfaceCheckbox = view.FindViewById<CheckBox>(Resource.Id.IDUserInterfaceCheckbox);
            CheckBox notifyCheckbox = view.FindViewById<CheckBox>(Resource.Id.IDServiceNotify);
            TextView notifyText = view.FindViewById<TextView>(Resource.Id.IDServiceNotifyText);
            ImageView downloadButton = view.FindViewById<ImageView>(Resource.Id.IDDownloadButton);

            tAppWeb.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            tAppEmail.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            tAppName.Text = $"S{(char)8226} Maintenance"; //S• Maintenance
            tAppDesc.Text = "Maintenance Management System";
            tAppCopyright.Text = "\u00a9 2022 Lantano s.r.o.";
            tAppVersion.Text = $"Verze {AssemblyInfo.Version.Major}.{AssemblyInfo.Version.Minor}.{AssemblyInfo.Version.Build}";

            // The parent activity's view model is cast to SettingsViewModel to learn whether a
            // user is set.
            bool userEmpty = ((SettingsViewModel)ParentTabActivity.ViewModel).ConnectionViewModel.IsUserEmpty;

            if (ParentTabActivity.Nfc.State == NfcState.NotSupported || userEmpty)
            {
                nfcBinding.Visibility = ViewStates.Gone;
            }
            else
            {
                // The click handler is attached only when the upload area stays visible.
                uploadButton.Click += (sender, args) => {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                        return;

                    NfcWritePage.Open(ParentTabActivity);
                };
            }

            uploadButton.SetTextColor(ThemeSelector.TextEnabledColor);

            userInterfaceCheckbox.Checked = ThemeSelector.IsLightTheme;
            // The checkbox only stores the choice; BaseActivity applies the theme in OnCreate, so
            // activities already created keep their look until they are created again.
            userInterfaceCheckbox.CheckedChange += (sender, args) => {
                ThemeSelector.IsLightTheme = args.IsChecked;
                Toast.MakeText(ParentTabActivity, Resource.String.SettingsChangeMessage, ToastLength.Short).Show();
            };

            notifyCheckbox.Checked = Core.Settings.DoNotification;
            notifyCheckbox.CheckedChange += (sender, args) => {
                // The setting is saved first and then read back to choose between starting and
                // cancelling the background alarm, and the caption under the checkbox follows the
                // same value.
                Core.Settings.DoNotification = args.IsChecked;

                if (Core.Settings.DoNotification)
                {
                    BackgroundService.SetAlarm(ParentTabActivity);
                    Toast.MakeText(ParentTabActivity, ParentTabActivity.Resources.GetString(Resource.String.ServiceRun), ToastLength.Short).Show();

                    notifyText.Text = ParentTabActivity.Resources.GetString(Resource.String.SettingsNotiYesCaption);
                }
                else
                {
                    BackgroundService.CancelAlarm(ParentTabActivity);
                    Toast.MakeText(ParentTabActivity, ParentTabActivity.Resources.GetString(Resource.String.ServiceStop), ToastLength.Short).Show();

                    notifyText.Text = ParentTabActivity.Resources.GetString(Resource.String.SettingsNotiNoCaption);
                }
            };

            // Sets the caption once from the stored setting; after that the checkbox handler keeps
            // it in step.
            notifyText.Text = Core.Settings.DoNotification ? ParentTabActivity.Resources.GetString(Resource.String.SettingsNotiYesCaption) : ParentTabActivity.Resources.GetString(Resource.String.SettingsNotiNoCaption);


            downloadButton.Click += async (sender, args) => {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // Android verze vyssi jak 22
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M && Application.Context.PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, Application.Context.PackageName) != Permission.Granted)
                {
                    // The same request code is matched in OnRequestPermissionsResult.
                    RequestPermissions(new string[] { Android.Manifest.Permission.WriteExternalStorage }, DroidUtils.RequestWriteExternalStorage);
                }
                else
                {
                    // Below API 23 the permission is granted at install time, so the download
                    // starts at once.
                    await DownloadNewVersion();
                }
            };


            return view;
        }

        /// <summary>
        /// Answers the storage permission request made by the download button; any other request
        /// code goes on to the base class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == DroidUtils.RequestWriteExternalStorage)
            {
                // A denial or an empty result leaves the download unstarted, and no message is
                // shown.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {

                    StartDownloadNewVersion();
                }

            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        async Task DownloadNewVersion()
        {
            try
            {
                // The update's details come from the view model; a file that is already downloaded
                // is reused instead of fetched again.
                NewVersionEntity ver = ViewModel.NewVersion;

                if (!await ver.IsFileAlreadyDownloaded())
                {

                    await ver.DownloadNewVersion();
                }

                // The installer is pointed at this path, so the package has to lie in the public
                // Downloads folder under the update's file name.
                var filePath = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, ver.FileName);

                string type = "application/vnd.android.package-archive";

                DownloadManager downloadManager  = (DownloadManager)ParentTabActivity.GetSystemService(Context.DownloadService);
                // Registers the file as a finished download that the media scanner may index and
                // that shows a notification, titled with the file name and described by name and
                // size text.
                downloadManager.AddCompletedDownload(ver.FileName, $"{ver.FileName} {ver.SizeText}", true, type, filePath, ver.Size, true);

                OpenNewVersion(filePath, type);

            }
            catch (Exception exc)
            {
                // A failure in checking, fetching, registering or opening the package ends up here
                // and goes to the shared download error handler.
                DroidUtils.HandleDownloadException(exc);
            }
        }

        /// <summary>
        /// Opens the downloaded package with the package installer, as DroidUtils.DownloadDmsFile
        /// opens a document: a file URI below API 24, else a FileProvider URI with read permission.
        /// </summary>
        void OpenNewVersion(string filePath, string type)
        {
            Intent intent = new Intent(Intent.ActionView);
            var file = new Java.IO.File(filePath);
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                intent.SetDataAndType(Android.Net.Uri.FromFile(file), type);
            else
            {
                // The authority is the package name plus ".provider"; it has to match a
                // FileProvider declared in the manifest, or GetUriForFile throws.
                intent.SetDataAndType(Android.Support.V4.Content.FileProvider.GetUriForFile(ParentTabActivity, ParentTabActivity.ApplicationContext.PackageName + ".provider", file), type);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            }
            ParentTabActivity.StartActivity(intent);
        }

        /// <summary>
        /// An async void wrapper lets the synchronous permission callback start the download;
        /// DownloadNewVersion catches exceptions itself and hands them to the download error
        /// handler.
        /// </summary>
        async void StartDownloadNewVersion()
        {
            await DownloadNewVersion();
        }


    }
}
