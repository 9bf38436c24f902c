using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;

namespace Lantano.Maintenance.Droid.Views
{
    // Tabs that the other-version detail screens add; each shows its layout bound to the tab's
    // view model.
    [Register("lantano.maintenance.droid.views.StartedMaintenanceDetailDetailView")]
    public class StartedMaintenanceDetailDetailView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.m_view_started_maintenance_detail_detail, null);
        }
    }

    [Register("lantano.maintenance.droid.views.StartedMaintenanceDetailInfoView")]
    public class StartedMaintenanceDetailInfoView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.m_view_started_maintenance_detail_info, null);
        }
    }

    [Register("lantano.maintenance.droid.views.MaintenanceStornoDetailInfoView")]
    public class MaintenanceStornoDetailInfoView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.m_view_storno_detail_info, null);
        }
    }

    [Register("lantano.maintenance.droid.views.StornoTaskDetailInfoView")]
    public class StornoTaskDetailInfoView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.StornoTaskDetailInfoView, null);
        }
    }

    [Register("lantano.maintenance.droid.views.OrderDetailInfoView")]
    public class OrderDetailInfoView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.m_view_order_detail_info, null);
        }
    }

    [Register("lantano.maintenance.droid.views.OrderDetailDmsView")]
    public class OrderDetailDmsView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.m_view_order_detail_dms, null);
        }
    }

    [Register("lantano.maintenance.droid.views.MaintenanceFinishDetailInfoView")]
    public class MaintenanceFinishDetailInfoView : BaseTabFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.m_view_finish_detail_info, null);
        }
    }
}
