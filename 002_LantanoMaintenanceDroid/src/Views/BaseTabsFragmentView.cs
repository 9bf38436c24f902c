using Android.OS;
using MvvmCross.Droid.FullFragging.Views;
using Lantano.Maintenance.Core.ViewModels;
using System.ComponentModel;

namespace Lantano.Maintenance.Droid.Views
{
    /// <summary>
    /// Base of the tabbed activities, as the tab fragments see it: the layout passed in holds
    /// the TabHost, and the tabs' fragments go into its tab content. Theme, loading and errors work
    /// as in BaseView; Nfc only tells the NFC state, tags are not read here.
    /// </summary>
    public abstract class BaseTabsFragmentView : MvxTabsFragmentActivity
    {
        readonly ViewLifecycle lifecycle;

        protected BaseTabsFragmentView(int resourceId) : base(resourceId, Android.Resource.Id.TabContent)
        {
            lifecycle = new ViewLifecycle(this);
        }

        public new BaseViewModel ViewModel => (BaseViewModel)base.ViewModel;

        internal NfcHelper Nfc => lifecycle.Nfc;

        protected override void OnCreate(Bundle bundle) => lifecycle.OnCreate(() => base.OnCreate(bundle));

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        protected virtual void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) => lifecycle.ShowError(e);

        protected override void OnRestart()
        {
            base.OnRestart();
            lifecycle.OnRestart(() => ViewModel.Refresh(false));
        }

        protected override void OnResume()
        {
            base.OnResume();
            DroidUtils.CurrentActivity = this;
        }
    }

    public abstract class BaseTabsFragmentView<TViewModel> : BaseTabsFragmentView where TViewModel : BaseViewModel
    {
        protected BaseTabsFragmentView(int resourceId) : base(resourceId) { }

        public new TViewModel ViewModel => (TViewModel)base.ViewModel;
    }
}
