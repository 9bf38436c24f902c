/*
 * Shows one maintenance item for cancellation as a tab host with detail and info tabs and a stop
 * button. If the item needs approval it lacks, the button first opens the NFC approval picker and
 * sets isApproving. OnResume, run on return from the picker, then stops the maintenance only if
 * approval was granted. Otherwise the button stops it at once.
 */
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity(Label = "Storno")]
    public class MaintenanceStornoDetailView : BaseTabsFragmentView<MaintenanceStornoDetailViewModel>
    {
        /// <summary>
        /// True only between the stop button opening the approval picker and the next OnResume,
        /// which clears it.
        /// </summary>
        private bool isApproving;

        public MaintenanceStornoDetailView() : base(Resource.Layout.m_view_storno_detail) { }

        protected override void AddTabs(Bundle args)
        {
            AddTab<MaintenanceStornoDetailDetailView>("detail", "Detail", args, ViewModel.DetailViewModel);
            AddTab<MaintenanceStornoDetailInfoView>("info", "Info", args, ViewModel.InfoViewModel);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            FindViewById<Button>(Resource.Id.b_stop_allowed).Click += (sender, args) =>
            {
                // Example: ApproveNeeded true and Approved false opens the picker; ApproveNeeded
                // false, or an item already approved, goes straight to stopping.
                if (ViewModel.Item.ApproveNeeded && !ViewModel.Item.Approved)
                {
                    isApproving = true;
                    NfcValuePickerPage.PickValue(this, ViewModel.Item, "Approval", "Schválení");
                }
                else
                {
                    DoStopMaintenance();
                }
            };
        }

        private void DoStopMaintenance()
        {
            var stopButton = FindViewById<Button>(Resource.Id.b_stop_allowed);
            // The button is disabled before the request; the callback shows a toast and closes the
            // activity.
            DroidUtils.SetButtonEnabled(this, false, stopButton, Resource.Drawable.maintenance_storno);

            ViewModel.StopMaintenance(() =>
            {
                Toast.MakeText(this, "úspěšně stornováno...", ToastLength.Short).Show();
                Finish();
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // If approval is still missing after the picker, nothing happens and the flag is
            // cleared, so the user has to tap the button again.
            if (isApproving && ViewModel.Item.ApproveNeeded && ViewModel.Item.Approved)
            {
                DoStopMaintenance();
            }
            isApproving = false;
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);
            var stopButton = FindViewById<Button>(Resource.Id.b_stop_allowed);
            if (stopButton != null)
            {
                // This can re-enable the button that DoStopMaintenance disabled, once the
                // view-model is neither busy nor loading.
                DroidUtils.SetButtonEnabled(this, !ViewModel.IsBusy && !ViewModel.IsLoading, stopButton, Resource.Drawable.maintenance_storno);
            }
        }
    }

    [Register("lantano.maintenance.droid.views.MaintenanceStornoDetailDetailView")]
    public class MaintenanceStornoDetailDetailView : BaseTabFragment
    {
        public new MaintenanceStornoDetailDetailViewModel ViewModel => (MaintenanceStornoDetailDetailViewModel)base.ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.m_view_storno_detail_detail, null);

            // Opening the picker here does not set the host's isApproving, so approving from this
            // tab never starts the stop on resume.
            view.FindViewById<ImageView>(Resource.Id.b_approval).Click += (sender, args) =>
            {
                NfcValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "Approval", "Schválení");
            };

            return view;
        }
    }
}
