/*
 * Shows the finish screen for one maintenance item as a tab host with detail, related and info
 * tabs. Each fragment gets its own child view-model taken from MaintenanceFinishDetailViewModel.
 * The detail tab wires picker icons that edit fields of its view-model's Item, opening them from
 * the hosting tab activity. The related tab lists related tasks and swaps in a list adapter that
 * hooks each row's icon to a picker chosen by the task's kind. Both fragments inflate with
 * BindingInflate so the MvvmCross bindings in their layouts are applied.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity(Label = "Ukončení")]
    public class MaintenanceFinishDetailView : BaseTabsFragmentView<MaintenanceFinishDetailViewModel>
    {
        public MaintenanceFinishDetailView() : base(Resource.Layout.m_view_finish_detail) { }

		/// <summary>
		/// Each tab gets a tag, a title, the shared arguments bundle and the matching child
		/// view-model; the calls run in the order detail, related, info.
		/// </summary>
		protected override void AddTabs(Bundle args)
        {
            AddTab<MaintenanceFinishDetailDetailView>("detail", "Detail", args, ViewModel.DetailViewModel);
            AddTab<MaintenanceFinishDetailRelatedView>("related", "Související", args, ViewModel.RelatedViewModel);
            AddTab<MaintenanceFinishDetailInfoView>("info", "Info", args, ViewModel.InfoViewModel);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);
        }
    }

    [Register("lantano.maintenance.droid.views.MaintenanceFinishDetailDetailView")]
    public class MaintenanceFinishDetailDetailView : BaseTabFragment
    {
        /// <summary>
        /// Casts the base view-model, so it throws InvalidCastException if the fragment was given a
        /// view-model of another type.
        /// </summary>
        public new MaintenanceFinishDetailDetailViewModel ViewModel => (MaintenanceFinishDetailDetailViewModel)base.ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view returned by the base call is ignored; this method returns its own
            // binding-inflated layout instead.
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.m_view_finish_detail_detail, null);
            
			view.FindViewById<ImageView>(Resource.Id.b_quantity_list).Click += (sender, args) =>
            {
                // Pickers here act on ViewModel.Item rather than on the view-model itself, and
                // open from ParentTabActivity rather than from the fragment.
                ListValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "QuantityList", "% plnění");
            };
            view.FindViewById<ImageView>(Resource.Id.b_note).Click += (sender, args) =>
            {
                TextValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "Note", "poznámky");
            };
            view.FindViewById<ImageView>(Resource.Id.b_variant_list).Click += (sender, args) =>
            {
                ListValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "VariantList", "varianty");
            };
            view.FindViewById<ImageView>(Resource.Id.b_defined_part).Click += (sender, args) =>
            {
                CatValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "DefinedPart");
            };
            view.FindViewById<ImageView>(Resource.Id.b_cat_qty).Click += (sender, args) =>
            {
                TextValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "CatQuantity", "množství");
            };
            view.FindViewById<ImageView>(Resource.Id.b_metrics_reading).Click += (sender, args) =>
            {
                MetricsValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "MetricsReading");
            };
            view.FindViewById<ImageView>(Resource.Id.b_work_reason).Click += (sender, args) =>
            {
                ListValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "WorkReason", "důvodu činnosti");
            };
            view.FindViewById<ImageView>(Resource.Id.b_approval).Click += (sender, args) =>
            {
                NfcValuePickerPage.PickValue(ParentTabActivity, ViewModel.Item, "Approval", "Schválení");
            };

            return view;
        }
    }

    [Register("lantano.maintenance.droid.views.MaintenanceFinishDetailRelatedView")]
    public class MaintenanceFinishDetailRelatedView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.m_view_finish_detail_related, null);

            // The replacement adapter calls this lambda with each row view and its data item,
            // which is cast to RelatedTaskEntity; an item of any other type throws.
            AdapterReplacer.ReplaceAdapterOfMvxListView(view.FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.movements_list),
                (v, dataContext) =>
                {
                    var item = (RelatedTaskEntity)dataContext;
                    
                    v.FindViewById<ImageView>(Resource.Id.b_defined_part_list).Click += (sender, args) =>
                        {
                            // The early return gives undefined-stock tasks priority: a task that
                            // is both an undefined-stock task and a metrics reading gets only the
                            // defined-parts picker. A task that is neither gets no picker at all.
                            if (item.IsUndefStockTask)
                            {
                                DefinedPartsPickerPage.PickValue(ParentTabActivity, item, "DefinedPartList");
                                return;
                            }
                            if (item.IsMetricsReading)
                            {
                                MetricsValuePickerPage.PickValue(ParentTabActivity, item, "MetricsReading");
                            }
                        };
                });
            return view;
        }
    }
}
