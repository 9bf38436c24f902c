/*
 * Shows the documents tab of a history item. A button uploads a file to the item, and each row of
 * the document list gets a download icon. From Android 6.0, downloading needs runtime permission
 * to write external storage. When that permission is missing, the row's entity is kept in
 * currentEntity and permission is requested. OnRequestPermissionsResult then finishes the download
 * if the permission is granted.
 */
using System;
using Android;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Plugin.FilePicker;
using Environment = Android.OS.Environment;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
    [Register("lantano.maintenance.droid.views.HistoryDetailDmsView")]
    public class HistoryDetailDmsView : BaseTabFragment
    {
        public HistoryDetailDmsViewModel ViewModel => (HistoryDetailDmsViewModel) base.ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = this.BindingInflate(Resource.Layout.HistoryDetailDms, null);

            // Upload file
            view.FindViewById<Button>(Resource.Id.createNewTaskButton).Click += async (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                // Uploads to the current item, passing its ID and its document list.
                await DroidUtils.UploadDmsFile(ViewModel.Item.ID, ViewModel.Item.DmsList);
            };

            // Download files
            AdapterReplacer.ReplaceAdapterOfMvxListView(view.FindViewById<MvxListView>(Resource.Id.DMSList), (v, dataContext) =>
            {
                var entity = (DmsEntity) dataContext;

                v.FindViewById<ImageView>(Resource.Id.downloadFileImageView).Click += (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick())
                        return;

                    // The runtime check applies only from API 23 (M). On older versions the
                    // manifest grant is enough, so the download starts at once.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M && Application.Context.PackageManager.CheckPermission(Manifest.Permission.WriteExternalStorage, Application.Context.PackageName) != Permission.Granted)
                    {
                        // Only one pending entity is kept. A second tap before the permission
                        // result replaces it, so the result downloads the last row tapped.
                        currentEntity = entity;
                        RequestPermissions(new[] { Manifest.Permission.WriteExternalStorage }, DroidUtils.RequestWriteExternalStorage);
                    }
                    else
                    {
                        DroidUtils.DownloadDmsFile(ViewModel.Item.ID, entity);
                    }
                };
            });
            return view;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == DroidUtils.RequestWriteExternalStorage)
            {
                // One permission was requested, so one granted result is required. A denial, or
                // the empty array of a cancelled request, downloads nothing.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    DroidUtils.DownloadDmsFile(ViewModel.Item.ID, currentEntity);
                }
            }
            else
            {
                // Other request codes are passed to the base class unchanged.
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        private DmsEntity currentEntity;
        private View view;
    }
}
