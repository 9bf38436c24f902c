/*
 * Shows a started maintenance as a tab host with detail and info tabs, each fragment given the
 * matching child view-model from StartedMaintenanceDetailViewModel. The activity adds no behaviour
 * beyond its tabs.
 */
using Android.App;
using Android.OS;
using Android.Views;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(Label = "Přehled")]
	public class StartedMaintenanceDetailView : BaseTabsFragmentView<StartedMaintenanceDetailViewModel>
	{
		public StartedMaintenanceDetailView() : base(Resource.Layout.m_view_started_maintenance_detail) {}

		protected override void AddTabs(Bundle args)
		{
            AddTab<StartedMaintenanceDetailDetailView>("detail", "Detail", args, ViewModel.DetailViewModel);
            AddTab<StartedMaintenanceDetailInfoView>("info", "Info", args, ViewModel.InfoViewModel);
		}
	}
}
