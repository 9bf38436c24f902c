using Android.OS;
using MvvmCross.Droid.FullFragging.Views;
using Lantano.Maintenance.Core;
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
        protected BaseTabsFragmentView(int resourceId) : base(resourceId, Android.Resource.Id.TabContent) { }

        public new BaseViewModel ViewModel => (BaseViewModel)base.ViewModel;

        internal NfcHelper Nfc { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            ThemeSelector.ApplyTheme(this);
            Nfc = new NfcHelper(this);
            base.OnCreate(bundle);
            ViewModel.Refresh(true);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        protected virtual void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Error" && !string.IsNullOrEmpty(ViewModel.Error))
                DroidUtils.OpenDialog(this, ViewModel.Error, () => {
                    if ((ViewModel.ErrorWhileCreating || CoreUtils.IsReturningToRoot) && !IsTaskRoot)
                        Finish();
                });
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            if (CoreUtils.IsReturningToRoot && !IsTaskRoot)
                Finish();
            else
                ViewModel.Refresh(false);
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
