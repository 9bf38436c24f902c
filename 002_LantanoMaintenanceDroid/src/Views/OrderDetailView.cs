/*
 * Shows an order before its maintenance starts, as a tab host with detail, info and DMS tabs and a
 * start button. The start flow mirrors cancellation. An item that needs approval it lacks first
 * goes through the NFC approval picker, and isApproving lets OnResume continue the start once
 * approval is set. DoStartMaintenance also takes a failure callback that shows the message and
 * gives the button back.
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
	[Activity(Label = "Zahájení")]
    public class OrderDetailView : BaseTabsFragmentView<OrderDetailViewModel>
    {
        /// <summary>
        /// Set only when the start button opens the approval picker; OnResume reads it once and
        /// clears it.
        /// </summary>
        private bool isApproving;

        public OrderDetailView() : base(Resource.Layout.m_view_order_detail) { }

        protected override void AddTabs(Bundle args)
        {
            AddTab<OrderDetailDetailView>("detail", "Detail", args, ViewModel.DetailViewModel);
            AddTab<OrderDetailInfoView>("info", "Info", args, ViewModel.InfoViewModel);
            AddTab<OrderDetailDmsView>("dms", "DMS", args, ViewModel.DmsViewModel);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            FindViewById<Button>(Resource.Id.b_start_allowed).Click += (sender, args) =>
            {
                if (ViewModel.Item.ApproveNeeded && !ViewModel.Item.Approved)
                {
                    isApproving = true;
                    NfcValuePickerPage.PickValue(this, ViewModel.Item, "Approval", "Schválení");
                }   
                else
                {
                    DoStartMaintenance();
                }
            };
        }

        private void DoStartMaintenance()
        {
            var startButton = FindViewById<Button>(Resource.Id.b_start_allowed);
            // Disabled here; it is re-enabled by the failure dialog's callback, or by a later
            // property change with neither IsBusy nor IsLoading set.
            DroidUtils.SetButtonEnabled(this, false, startButton, Resource.Drawable.maintenance_start);

            // On success a toast is shown and the activity closes; on failure, s is the message
            // handed to DroidUtils.OpenDialog together with a callback that re-enables the button.
            ViewModel.StartMaintenance(() =>
            {
                Toast.MakeText(this, "úspěšně zahájeno...", ToastLength.Short).Show();
                Finish();
            }, s =>
            {
                DroidUtils.OpenDialog(this, s, 
                    () => DroidUtils.SetButtonEnabled(this, true, startButton, Resource.Drawable.maintenance_start));
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // All three checks are needed: without isApproving, any resume of an approved item
            // would start the maintenance again.
            if (isApproving && ViewModel.Item.ApproveNeeded && ViewModel.Item.Approved)
            {
                DoStartMaintenance();
            }
            isApproving = false;
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);
            var startButton = FindViewById<Button>(Resource.Id.b_start_allowed);
            if (startButton != null)
            {
                // Unlike the initial click, this only looks at the busy and loading flags, not at
                // approval.
                DroidUtils.SetButtonEnabled(this, !ViewModel.IsBusy && !ViewModel.IsLoading, startButton, Resource.Drawable.maintenance_start);
            }
        }
    }

    [Register("lantano.maintenance.droid.views.OrderDetailDetailView")]
    public class OrderDetailDetailView : BaseTabFragment
    {
        public new OrderDetailDetailViewModel ViewModel => (OrderDetailDetailViewModel)base.ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.m_view_order_detail_detail, null);
            
            // Approving from this tab leaves the host's isApproving false, so it does not trigger
            // a start on resume.
            view.FindViewById<ImageView>(Resource.Id.b_approval).Click += (sender, args) =>
            {
                NfcValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "Approval", "Schválení");
            };
            view.FindViewById<ImageView>(Resource.Id.b_variant_list).Click += (sender, args) =>
            {
                ListValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "VariantList", "varianty");
            };

            return view;
        }
    }
}
