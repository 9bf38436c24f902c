/*
 * An attachments tab for a task to start. The upload button passes the item's ID and DmsList to
 * DroidUtils.UploadDmsFile. Each row's download icon downloads that row's entity. On Android 6 and
 * later without write-storage permission, the tap instead remembers the entity in currentEntity
 * and requests the permission. OnRequestPermissionsResult then downloads it if the permission is
 * granted.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
    [Register("lantano.maintenance.droid.views.StartTaskDetailDmsView")]
    public class StartTaskDetailDmsView : BaseTabFragment
    {
        private View view;

        public new StartTaskDetailDmsViewModel ViewModel => (StartTaskDetailDmsViewModel)base.ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = this.BindingInflate(Resource.Layout.start_task_detail_dms_view, null);

            //选择附件
            Button pickFileButton = view.FindViewById<Button>(Resource.Id.uploadDmsButton);
            pickFileButton.Click += async (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                await DroidUtils.UploadDmsFile(ViewModel.Item.ID, ViewModel.Item.DmsList);
            };

            //下载附件
            MvxListView gridView = view.FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.gridView);
            // The callback receives each row's view and its data context, which is cast to
            // DmsEntity so the row's click handler knows which file to fetch.
            AdapterReplacer.ReplaceAdapterOfMvxListView(gridView, 
                (v, dataContext) =>
                {
                    DmsEntity entity = (DmsEntity)dataContext;
                    ImageView imageButton = v.FindViewById<ImageView>(Resource.Id.imgDownload);
                    imageButton.Click += (sender, args) =>
                    {
                        if (!SingleClickHelper.Instance.IsSingleClick())
                            return;

                        // Runtime permission checks apply only from API level 23 (M). Below that,
                        // the manifest grant is enough and the download starts at once.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.M &&
                                Application.Context.PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, Application.Context.PackageName) != Android.Content.PM.Permission.Granted)
                        {
                            // Only one pending entity is kept, so a second tap before the user
                            // answers replaces the first.
                            currentEntity = entity;

                            //需要外部存储授权
                            RequestPermissions(new string[] { Android.Manifest.Permission.WriteExternalStorage }, requestCodeDownloadFile);

                        }
                        else
                            DroidUtils.DownloadDmsFile(ViewModel.Item.ID, entity);
                    };
                });

            return view;
        }

        private DmsEntity currentEntity;

        /// <summary>
        /// The request code comes from DroidUtils so that OnRequestPermissionsResult can match its
        /// own request.
        /// </summary>
        private const int requestCodeDownloadFile = DroidUtils.RequestWriteExternalStorage;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case requestCodeDownloadFile:
                    {
                        // The download runs only when exactly one result arrives and it is
                        // granted. A denial leaves currentEntity unused.
                        if (grantResults.Length == 1 && grantResults[0] == Android.Content.PM.Permission.Granted)
                            DroidUtils.DownloadDmsFile(ViewModel.Item.ID, currentEntity);
                    }
                    break;
                default:
                    // Request codes this tab did not issue are passed to the base class.
                    base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                    break;
            }
        }
    }
}
