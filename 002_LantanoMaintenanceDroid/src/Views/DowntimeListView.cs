using Android.App;
using Android.Widget;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// List of downtimes; a row opens its detail, the add button the new downtime form. Reloads on return.
	/// </summary>
	[Activity]
	public class DowntimeListView : BaseView<DowntimeListViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			this.SetContentView(Resource.Layout.downtime_list);

			this.FindViewById<MySwipeRefreshLayout>(Resource.Id.swiperefresh).OnRefresh += (sender, args) =>
			{
				this.ViewModel.Refresh(false);
			};

			this.FindViewById<Button>(Resource.Id.addDowntimeButton).Click += (sender, args) =>
			{
				if (!SingleClickHelper.Instance.IsSingleClick())
					return;

				this.ViewModel.ShowAddDowntimeView();
			};
		}
	}
}
