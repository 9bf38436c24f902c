/*
 * The home activity. It sets the shared DroidUtils.IsMainViewOpened flag on create and clears it
 * on back press. On each resume it resets CoreUtils.IsReturningToRoot, a flag the task screens
 * read before prompting on back. It wires pull-to-refresh, settings, start and request buttons to
 * view model navigation. On property changes it shows or hides the loading bar and enables the two
 * task buttons from Settings.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.ViewModels;
using System.ComponentModel;

namespace Lantano.Maintenance.Droid.Views
{
    [Activity]
    public class MainView : BaseView<MainViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The flag is set before base.OnCreate runs, and it is cleared only in OnBackPressed.
            DroidUtils.IsMainViewOpened = true;

            base.OnCreate(bundle);

            // This lookup happens after base.OnCreate, but the layout is set in OnViewModelSet.
            // That must already have run, or refreshLayout is null and the next line throws.
            MySwipeRefreshLayout refreshLayout = FindViewById<MySwipeRefreshLayout>(Resource.Id.refreshLayout);
            refreshLayout.OnRefresh += (sender, args) =>
            {
                ViewModel.Refresh(false);
            };
        }

        public override void OnBackPressed()
        {
            DroidUtils.IsMainViewOpened = false;
            base.OnBackPressed();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Reaching this screen ends any return to root, so other screens go back to their
            // normal back-press prompts.
            CoreUtils.IsReturningToRoot = false;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.main_view);

            //设置按钮
            ImageView settingsButton = FindViewById<ImageView>(Resource.Id.settingsButton);
            settingsButton.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                ViewModel.ShowSettings();
            };

            //开工按钮
            Button startMaintenanceButton = FindViewById<Button>(Resource.Id.startMaintenance);
            startMaintenanceButton.SetTextColor(ThemeSelector.TextEnabledColor);
            startMaintenanceButton.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                ViewModel.ShowStartNewTaskView();
            };

            //申请任务按钮
            Button requestMaintenanceButton = FindViewById<Button>(Resource.Id.requestMaintenance);
            requestMaintenanceButton.SetTextColor(ThemeSelector.TextEnabledColor);
            requestMaintenanceButton.Click += (sender, args) =>
            {
                if (!SingleClickHelper.Instance.IsSingleClick())
                    return;
                ViewModel.ShowRequestNewTaskView();
            };
        }

        /// <summary>
        /// The progress bar reacts only to IsLoading. Both task buttons are refreshed on every
        /// property change, but their state comes from Settings rather than from the view model.
        /// </summary>
        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);
            //更新数据加载指示
            if (e.PropertyName == nameof(ViewModel.IsLoading))
            {
                //设置进度条Loading状态
                ProgressBar loadingProgressBar = FindViewById<ProgressBar>(Resource.Id.loadingProgressbarHorizontal);
                if (loadingProgressBar != null)
                    loadingProgressBar.Visibility = ViewModel.IsLoading ? ViewStates.Visible : ViewStates.Invisible;
            }

            //开工按钮启用状态
            Button startMaintenanceButton = FindViewById<Button>(Resource.Id.startMaintenance);
            if (startMaintenanceButton != null)
            {
                DroidUtils.SetButtonEnabled(this, Settings.AllowTranStart, startMaintenanceButton, Resource.Drawable.button_back_orange);
            }

            Button requestMaintenanceButton = FindViewById<Button>(Resource.Id.requestMaintenance);
            if (requestMaintenanceButton != null)
            {
                DroidUtils.SetButtonEnabled(this, Settings.AllowTranRequest, requestMaintenanceButton, Resource.Drawable.button_back_yellow);
            }
        }
    }
}
