/*
 * Lists the DMS attachments of the task-detail item and lets the user add or download them. The
 * add button uploads a file under the item's ID into its DmsList. Each attachment row's download
 * button first checks whether write-storage permission is needed. When it is, the row's entity is
 * kept in a field and permission is requested, and OnRequestPermissionsResult does the download
 * once permission is granted.
 */
namespace Lantano.Maintenance.Droid.Views
{
    using System;

    using Android.Content.PM;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;

    using global::Lantano.Maintenance.Core;
    using global::Lantano.Maintenance.Core.Entities;
    using global::Lantano.Maintenance.Core.ViewModels;

    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Binding.Droid.BindingContext;

    [Android.Runtime.Register("lantano.maintenance.droid.views.FinishTaskDetailDmsView")]
    public class FinishTaskDetailDmsView : BaseTabFragment
    {
        private View view;

        public new FinishTaskDetailDmsViewModel ViewModel
        {
            get
            {
                return (FinishTaskDetailDmsViewModel)base.ViewModel;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            this.view = this.BindingInflate(Resource.Layout.tab_finishtask_dms, null);

            // add dms attachment 
            var addDmsButton = this.view.FindViewById<Button>(Resource.Id.btnAddDms);
            // The handler is async so the UI thread is not blocked while DroidUtils uploads; a
            // null Item makes the tap do nothing.
            addDmsButton.Click += async (sender, args) =>
                {
                    if (!SingleClickHelper.Instance.IsSingleClick() || this.ViewModel.Item == null)
                    {
                        return;
                    }
                    await DroidUtils.UploadDmsFile(this.ViewModel.Item.ID, this.ViewModel.Item.DmsList);
                };

            // Row setup given to AdapterReplacer: it receives a row view and its data context,
            // which must be a DmsEntity or the cast throws.
            Action<View, object> template = (v, dataContext) =>
                {
                    var entity = (DmsEntity)dataContext;

                    v.FindViewById<ImageView>(Resource.Id.btnDownload).Click +=
                        (sender, args) =>
                        {
                            if (!SingleClickHelper.Instance.IsSingleClick())
                            {
                                return;
                            }

                            // Runtime permission checks apply from Android 6.0 (API 23,
                            // BuildVersionCodes.M); below that the download goes straight ahead.
                            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M &&
                                Android.App.Application.Context.PackageManager.CheckPermission("android.permission.WRITE_EXTERNAL_STORAGE", Android.App.Application.Context.PackageName) !=
                                Permission.Granted)
                            {
                                // Only one entity is held, so a second download tap before the
                                // permission answer replaces the first entity and only the second
                                // is downloaded.
                                this.currentEntity = entity;
                                this.RequestPermissions(new[] { "android.permission.WRITE_EXTERNAL_STORAGE" }, DroidUtils.RequestWriteExternalStorage);
                            }
                            else
                            {
                                DroidUtils.DownloadDmsFile(this.ViewModel.Item.ID, entity);
                            }
                        };
                };

            AdapterReplacer.ReplaceAdapterOfMvxListView(
                this.view.FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.dmsAttachmentListView),
                template);
            return this.view;
        }

        private DmsEntity currentEntity;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Only this fragment's write-storage request code is handled here; any other code goes
            // to the base class.
            if (requestCode == DroidUtils.RequestWriteExternalStorage)
            {
                // Exactly one result, and it must be granted; a denial or a cancelled request
                // (empty results) leaves the pending download undone.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    DroidUtils.DownloadDmsFile(this.ViewModel.Item.ID, this.currentEntity);
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
