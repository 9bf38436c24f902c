using System;
using Android.Content;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Views;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using System.ComponentModel;

namespace Lantano.Maintenance.Droid.Views
{
    /// <summary>
    /// What BaseView and BaseTabsFragmentView share, as they derive from different activities:
    /// theme and NFC before the view model is loaded, its errors, and closing while the app
    /// unwinds to the root screen.
    /// </summary>
    internal sealed class ViewLifecycle
    {
        readonly MvxActivity activity;

        internal ViewLifecycle(MvxActivity activity)
        {
            this.activity = activity;
        }

        internal NfcHelper Nfc { get; private set; }

        BaseViewModel ViewModel => (BaseViewModel)activity.ViewModel;

        /// <summary>
        /// The theme is set before baseOnCreate, because the layout is inflated in
        /// OnViewModelSet during it; the view model is loaded after it.
        /// </summary>
        internal void OnCreate(Action baseOnCreate)
        {
            ThemeSelector.ApplyTheme(activity);
            Nfc = new NfcHelper(activity);
            baseOnCreate();
            ViewModel.Refresh(true);
        }

        /// <summary>
        /// An error raised while creating, or a fatal one, closes the screen once the dialog is
        /// confirmed; the root screen stays.
        /// </summary>
        internal void ShowError(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Error" && !string.IsNullOrEmpty(ViewModel.Error))
                DroidUtils.OpenDialog(activity, ViewModel.Error, () => {
                    if ((ViewModel.ErrorWhileCreating || CoreUtils.IsReturningToRoot) && !activity.IsTaskRoot)
                        activity.Finish();
                });
        }

        /// <summary>
        /// While the app unwinds to the root screen, every screen above it closes instead of
        /// returning.
        /// </summary>
        internal void OnRestart(Action returning)
        {
            if (CoreUtils.IsReturningToRoot && !activity.IsTaskRoot)
                activity.Finish();
            else
                returning();
        }
    }

    /// <summary>
    /// Base of the single-screen activities: applies the theme, loads the view model on create
    /// and reloads it on return, shows its errors, and passes NFC tags to NfcHandleResult while
    /// resumed, as BaseActivity does.
    /// </summary>
    public abstract class BaseView<TViewModel> : MvxActivity<TViewModel> where TViewModel : BaseViewModel
    {
        readonly ViewLifecycle lifecycle;

        protected BaseView()
        {
            lifecycle = new ViewLifecycle(this);
        }

        internal NfcHelper Nfc => lifecycle.Nfc;

        protected override void OnCreate(Bundle bundle) => lifecycle.OnCreate(() => base.OnCreate(bundle));

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        /// <summary>
        /// Runs for every change of a view model property; shows the view model's errors.
        /// </summary>
        protected virtual void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) => lifecycle.ShowError(e);

        /// <summary>
        /// Called when the screen comes back to the front after another one was over it.
        /// </summary>
        protected virtual void OnReturning()
        {
            ViewModel.Refresh(false);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            lifecycle.OnRestart(OnReturning);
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

    /// <summary>
    /// Base of the forms of critical faults and downtimes: the edit icons open their pickers, and
    /// the save button saves; it is enabled only when CanSave and the view model is neither busy
    /// nor loading, and follows every view model change.
    /// </summary>
    public abstract class BaseFormView<TViewModel> : BaseView<TViewModel> where TViewModel : BaseViewModel
    {
        /// <summary>
        /// Whether the edit icons may open their pickers; they never do while the view model is busy.
        /// </summary>
        protected abstract bool CanEdit { get; }

        /// <summary>
        /// Whether the form can be saved, busy and loading aside.
        /// </summary>
        protected abstract bool CanSave { get; }

        /// <summary>
        /// A single click on the icon imageViewId runs edit, when CanEdit and the view model is not busy.
        /// </summary>
        protected void OnEdit(int imageViewId, Action edit)
        {
            FindViewById<ImageView>(imageViewId).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick() || !CanEdit || ViewModel.IsBusy)
                    return;

                edit();
            };
        }

        /// <summary>
        /// A single click on the save button runs save; when the server took it, "saved" is shown
        /// and done runs, if given.
        /// </summary>
        protected void OnSave(Action<Action> save, Action done = null)
        {
            FindViewById<Button>(Resource.Id.saveButton).Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;

                save(() =>
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.saved), ToastLength.Short).Show();
                    done?.Invoke();
                });
            };
        }

        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);

            UpdateSaveButton();
        }

        protected void UpdateSaveButton()
        {
            var save = FindViewById<Button>(Resource.Id.saveButton);
            if (save != null)
                DroidUtils.SetButtonEnabled(this, !ViewModel.IsBusy && !ViewModel.IsLoading && CanSave, save);
        }
    }
}
