using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;

namespace Lantano.Maintenance.Droid.Views
{
    /// <summary>
    /// A tab that the other-version detail screens add: it shows its layout bound to the tab's
    /// view model.
    /// </summary>
    public abstract class LayoutTabFragment : BaseTabFragment
    {
        readonly int layoutId;

        protected LayoutTabFragment(int layoutId)
        {
            this.layoutId = layoutId;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(layoutId, null);
        }
    }

    /// <summary>
    /// Detail tab of a started order's overview.
    /// </summary>
    [Register("lantano.maintenance.droid.views.StartedMaintenanceDetailDetailView")]
    public class StartedMaintenanceDetailDetailView : LayoutTabFragment
    {
        public StartedMaintenanceDetailDetailView() : base(Resource.Layout.m_view_started_maintenance_detail_detail) { }
    }

    /// <summary>
    /// Info tab of a started order's overview.
    /// </summary>
    [Register("lantano.maintenance.droid.views.StartedMaintenanceDetailInfoView")]
    public class StartedMaintenanceDetailInfoView : LayoutTabFragment
    {
        public StartedMaintenanceDetailInfoView() : base(Resource.Layout.m_view_started_maintenance_detail_info) { }
    }

    /// <summary>
    /// Info tab of cancelling a started order.
    /// </summary>
    [Register("lantano.maintenance.droid.views.MaintenanceStornoDetailInfoView")]
    public class MaintenanceStornoDetailInfoView : LayoutTabFragment
    {
        public MaintenanceStornoDetailInfoView() : base(Resource.Layout.m_view_storno_detail_info) { }
    }

    /// <summary>
    /// Info tab of a task to cancel.
    /// </summary>
    [Register("lantano.maintenance.droid.views.StornoTaskDetailInfoView")]
    public class StornoTaskDetailInfoView : LayoutTabFragment
    {
        public StornoTaskDetailInfoView() : base(Resource.Layout.StornoTaskDetailInfoView) { }
    }

    /// <summary>
    /// Info tab of starting an order.
    /// </summary>
    [Register("lantano.maintenance.droid.views.OrderDetailInfoView")]
    public class OrderDetailInfoView : LayoutTabFragment
    {
        public OrderDetailInfoView() : base(Resource.Layout.m_view_order_detail_info) { }
    }

    /// <summary>
    /// DMS tab of starting an order.
    /// </summary>
    [Register("lantano.maintenance.droid.views.OrderDetailDmsView")]
    public class OrderDetailDmsView : LayoutTabFragment
    {
        public OrderDetailDmsView() : base(Resource.Layout.m_view_order_detail_dms) { }
    }

    /// <summary>
    /// Info tab of finishing an order.
    /// </summary>
    [Register("lantano.maintenance.droid.views.MaintenanceFinishDetailInfoView")]
    public class MaintenanceFinishDetailInfoView : LayoutTabFragment
    {
        public MaintenanceFinishDetailInfoView() : base(Resource.Layout.m_view_finish_detail_info) { }
    }
}
