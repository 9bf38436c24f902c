using Android.App;
using Android.Widget;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
	/// <summary>
	/// List of critical faults; a row opens its detail, the add button the new fault form. Reloads on return.
	/// </summary>
	[Activity]
	public class CriticalListView : BaseView<CriticalListViewModel>
	{
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			this.SetContentView(Resource.Layout.critical_list);

			this.FindViewById<MySwipeRefreshLayout>(Resource.Id.swiperefresh).OnRefresh += (sender, args) =>
			{
				this.ViewModel.Refresh(false);
			};

			this.FindViewById<Button>(Resource.Id.addCriticalButton).Click += (sender, args) =>
			{
				if (!SingleClickHelper.Instance.IsSingleClick())
					return;

				this.ViewModel.ShowAddCriticalView();
			};
		}
	}
}
