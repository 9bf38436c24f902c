/*
 * Shows one stock item in two tabs. The base constructor gets the activity's layout. AddTabs
 * registers the detail and location tabs, each with a tag, a localized caption, the incoming args
 * and its own child view model. Each tab fragment then inflates its own layout with bindings.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// Tabbed activity for one stock item: its detail and its locations, each bound to its own child view model.
	/// </summary>
	[Activity]
	public class StockDetailView : BaseTabsFragmentView<StockDetailViewModel>
	{
		public StockDetailView() : base(Resource.Layout.stock_detail_view) { }

		protected override void AddTabs(Bundle args)
		{
			this.AddTab<StockDetailDetailView>("detail", this.Resources.GetString(Resource.String.tabTemplateDetail), args, this.ViewModel.DetailViewModel);
			this.AddTab<StockDetailLocationView>("location", this.Resources.GetString(Resource.String.LocationCaption), args, this.ViewModel.LocationViewModel);
		}
	}

	[Register("lantano.maintenance.droid.views.StockDetailDetailView")]
	public class StockDetailDetailView : BaseTabFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			// The view from the base call is discarded; the layout is inflated with bindings and
			// no parent.
			return this.BindingInflate(Resource.Layout.stock_detail_detail, null);
		}
	}

	[Register("lantano.maintenance.droid.views.StockDetailLocationView")]
	public class StockDetailLocationView : BaseTabFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			return this.BindingInflate(Resource.Layout.stock_detail_location, null);
		}
	}
}
