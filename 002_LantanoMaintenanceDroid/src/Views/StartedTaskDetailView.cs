/*
 * Tabbed activity for a started task with a detail tab and a DMS tab, plus the two fragments those
 * tabs show. The detail fragment only inflates its bound layout. The DMS fragment wires an upload
 * button for the task's document list and a download button on each list row. On Android M and
 * later, a download first checks the write-storage permission. If it is missing, the row's entity
 * is remembered in currentEntity and the permission is requested. OnRequestPermissionsResult then
 * downloads that entity if the single requested permission was granted.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity]
	public class StartedTaskDetailView : BaseTabsFragmentView<StartedTaskDetailViewModel>
	{
		public StartedTaskDetailView() : base(Resource.Menu.StartedTaskDetailMenu) { }

		protected override void AddTabs(Bundle args)
		{
			// Each tab is bound to its own child view model of the activity's view model.
			this.AddTab<StartedTaskDetailDetailView>("detail", this.Resources.GetString(Resource.String.StartedTask_Detail), args, this.ViewModel.DetailViewModel);
			this.AddTab<StartedTaskDetailDmsView>("dms", this.Resources.GetString(Resource.String.StartedTask_DmsTabTitle), args, this.ViewModel.DmsViewModel);
		}
	}

	/// <summary>
	/// Register fixes the Java class name of the fragment, so it can be created by that name on the
	/// Java side.
	/// </summary>
	[Register("lantano.maintenance.droid.views.StartedTaskDetailDetailView")]
	public class StartedTaskDetailDetailView : BaseTabFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			// Inflated with no parent view, so the layout is not attached to the container here.
			return this.BindingInflate(Resource.Layout.StartedTaskDetail_Detail_Table, null);
		}
	}

	[Register("lantano.maintenance.droid.views.StartedTaskDetailDmsView")]
	public class StartedTaskDetailDmsView : BaseTabFragment
	{
        /// <summary>
        /// Grant request code
        /// </summary>
        private const int RQ_GRANT = DroidUtils.RequestWriteExternalStorage;

		/// <summary>
		/// Root view
		/// </summary>
		private View view;

        /// <summary>
        /// Entity which a file will may be downloaded from.
        /// </summary>
        private DmsEntity currentEntity;

		/// <summary>
		/// Casts the base view model, so this fragment must be given a
		/// StartedTaskDetailDmsViewModel or the getter throws InvalidCastException.
		/// </summary>
		public new StartedTaskDetailDmsViewModel ViewModel
		{
			get { return (StartedTaskDetailDmsViewModel)base.ViewModel; }
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			this.view = this.BindingInflate(Resource.Layout.StartedTaskDetail_Dms_Table, null);

			// Upload DMS button
			var uploadDmsButton = this.view.FindViewById<Button>(Resource.Id.UploadDmsButton);
			// Uploads into the current item's DMS list by item ID; the tap is ignored unless
			// SingleClickHelper accepts it.
			uploadDmsButton.Click += async (sender, args) =>
			{
                if (!Lantano.Maintenance.Droid.SingleClickHelper.Instance.IsSingleClick())
                    return;
                
				await DroidUtils.UploadDmsFile(this.ViewModel.Item.ID, this.ViewModel.Item.DmsList);
			};

			// Replace dms list adapter
			AdapterReplacer.ReplaceAdapterOfMvxListView(
				this.view.FindViewById<MvxListView>(Resource.Id.DmsListView), 
				(v, dataContext) =>
				{
					// Every row of this list is expected to be bound to a DmsEntity.
					var entity = (DmsEntity)dataContext;

					// Download file button
					var downloadDmsButton = v.FindViewById<ImageView>(Resource.Id.DownloadDmsButton);
					downloadDmsButton.Click += (sender, args) =>
					                                  {
                                                          if (!Lantano.Maintenance.Droid.SingleClickHelper.Instance.IsSingleClick())
                                                              return;
                                                          
					                                      // Check permission (in-runtime) for marshmallow or later
					                                      if (Build.VERSION.SdkInt >= BuildVersionCodes.M 
					                                          && Android.App.Application.Context.PackageManager.CheckPermission("android.permission.WRITE_EXTERNAL_STORAGE", Android.App.Application.Context.PackageName) != Permission.Granted)
					                                      {
						                                      // Current entity using to download a file after permisson grant
						                                      this.currentEntity = entity;
						                                      
							                                  // Request permissions
							                                  string[] perms = new string[] { "android.permission.WRITE_EXTERNAL_STORAGE" };
							                                  // The request code matches the one checked in
							                                  // OnRequestPermissionsResult, which resumes the
							                                  // download.
							                                  RequestPermissions(perms, RQ_GRANT);
					                                      }
					                                      else
					                                      {
					                                          // Below Android M, or with the permission already
					                                          // granted, the file is downloaded at once.
					                                          DroidUtils.DownloadDmsFile(this.ViewModel.Item.ID, entity);
					                                      }
					                                  };
				});
	         
			return view;
		}

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Only results for this request code are handled here; other codes go to the base
            // class.
            if (requestCode == RQ_GRANT)
            {
                // Exactly one permission was requested, so one result is expected; a denial or any
                // other result count downloads nothing.
                if (grantResults.Length == 1)
                {
                    if (grantResults[0] == Permission.Granted)
                    {
						DroidUtils.DownloadDmsFile(this.ViewModel.Item.ID, this.currentEntity);
                    }
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
	}
}
