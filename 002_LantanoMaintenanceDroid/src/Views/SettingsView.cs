/*
 * Shows the settings screen as two tabs, connection and about, each bound to its own part of
 * SettingsViewModel. The back button is routed by busy state, whether a user is set and whether
 * the main view is open.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Plugin.Settings;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.ValuePickers;
using ZXing;

namespace Lantano.Maintenance.Droid.Views
{
	[Activity(WindowSoftInputMode = SoftInput.StateHidden)]
    public class SettingsView : BaseTabsFragmentView<SettingsViewModel>
	{
		public SettingsView() : base(Resource.Layout.SettingsView) { }
		
		protected override void AddTabs(Bundle args) {
            AddTab<SettingsConnectionView>("settings", Resources.GetString(Resource.String.settings), args, ViewModel.ConnectionViewModel);
            AddTab<SettingsAboutView>("about", Resources.GetString(Resource.String.about), args, ViewModel.AboutViewModel);
        }

		protected override void OnViewModelSet() {
            base.OnViewModelSet();
        }

		public override void OnBackPressed() {
			if (ViewModel.IsBusy)
				return;

			// With no user, back never opens the main view. If the main view is open, the flag is
			// cleared and FinishAffinity closes this screen and those below it; otherwise back
			// behaves normally.
			if (ViewModel.ConnectionViewModel.IsUserEmpty) {
				if (DroidUtils.IsMainViewOpened) {
					DroidUtils.IsMainViewOpened = false;
					FinishAffinity();
				}
				else
					base.OnBackPressed();

				return;
			}

			if (!DroidUtils.IsMainViewOpened) {
				ViewModel.ShowMainView();
				Finish();
				return;
			}

			base.OnBackPressed();
		}
	}
}
