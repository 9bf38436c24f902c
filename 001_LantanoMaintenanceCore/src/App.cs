using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Services;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Core
{
	/// <summary>
	/// The core application: registers the MMS client and starts with the sign-in screen when no
	/// user is stored, else with the main screen.
	/// </summary>
	public class App : MvxApplication
	{
		public override void Initialize()
		{
			Mvx.RegisterSingleton<IMmsWebService>(() => new MmsWebService());

			if (string.IsNullOrEmpty(Settings.UserID))
				RegisterAppStart<SettingsViewModel>();
			else
				RegisterAppStart<MainViewModel>();
		}
	}
}
