using Android.Content;
using Android.OS;
using MvvmCross.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using System.ComponentModel;

namespace Lantano.Maintenance.Droid.Views
{
    /// <summary>
    /// Base of the single-screen activities: applies the theme, loads the view model on create
    /// and reloads it on return, shows its errors, and passes NFC tags to NfcHandleResult while
    /// resumed, as BaseActivity does.
    /// </summary>
    public abstract class BaseView<TViewModel> : MvxActivity<TViewModel> where TViewModel : BaseViewModel
    {
        internal NfcHelper Nfc { get; private set; }

        /// <summary>
        /// The theme is set before base.OnCreate, because the layout is inflated in
        /// OnViewModelSet during it.
        /// </summary>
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

        /// <summary>
        /// Runs for every change of a view model property. An error raised while creating, or
        /// a fatal one, closes the screen once the dialog is confirmed; the root screen stays.
        /// </summary>
        protected virtual void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Error" && !string.IsNullOrEmpty(ViewModel.Error))
                DroidUtils.OpenDialog(this, ViewModel.Error, () => {
                    if ((ViewModel.ErrorWhileCreating || CoreUtils.IsReturningToRoot) && !IsTaskRoot)
                        Finish();
                });
        }

        /// <summary>
        /// Called when the screen comes back to the front after another one was over it.
        /// </summary>
        protected virtual void OnReturning()
        {
            ViewModel.Refresh(false);
        }

        /// <summary>
        /// While the app unwinds to the root screen, every screen above it closes instead.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();
            if (CoreUtils.IsReturningToRoot && !IsTaskRoot)
                Finish();
            else
                OnReturning();
        }

        protected override void OnResume()
        {
            base.OnResume();
            DroidUtils.CurrentActivity = this;
            Nfc.EnableNfcDispatch();
        }

        protected override void OnPause()
        {
            base.OnPause();
            Nfc.DisableNfcDispatch();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (Nfc.State == NfcState.Ready)
            {
                NfcResult result = Nfc.HandleIntent(intent);
                if (result != NfcResult.NotTagIntent)
                    NfcHandleResult(result);
            }
        }

        protected virtual void NfcHandleResult(NfcResult result)
        {
        }
    }
}
