/*
 * Shows the list of maintenance items available for cancellation, with no code beyond loading its
 * layout.
 */
using Android.App;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity(Label = "Storno")]
    public class MaintenanceStornoListView : BaseView<MaintenanceStornoListViewModel>
	{
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.m_view_storno);
        }
    }
}
