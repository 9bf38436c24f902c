/*
 * Shows the list of started tasks; a swipe on the refresh layout reloads it through the view
 * model, and OnReturning is overridden with an empty body, so coming back to this screen runs none
 * of the base return handling.
 */
using Android.App;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity]
	public class StartedMaintenanceListView : BaseView<StartedTaskListViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
      
			this.SetContentView(Resource.Layout.StartedTaskList);

			var refreshLayout = this.FindViewById<MySwipeRefreshLayout>(Resource.Id.swiperefresh);
			refreshLayout.OnRefresh += (sender, args) =>
            {
                this.ViewModel.Refresh(false);
            };
		}

        protected override void OnReturning()
        {
        }
	}
}
