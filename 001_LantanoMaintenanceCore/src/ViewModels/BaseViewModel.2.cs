/*
 * Base for view models. It supplies empty navigation hooks, an Error property that also notifies
 * IsError, busy and loading flags that subclasses set, and a connectivity label. Version and
 * configuration names are read on each access.
 */
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Plugin.Connectivity;

namespace Lantano.Maintenance.Core.ViewModels
{
	public abstract class BaseViewModel : MvxNotifyPropertyChanged, IMvxNavigationAware
	{
		public virtual void OnNavigatedTo(object parameter)
		{
		}

		public virtual void OnNavigatingTo(object parameter)
		{
		}

		/// <summary>
		/// ErrorWhileCreating keeps this true even when Error is null.
		/// </summary>
		public bool IsError => Error != null || ErrorWhileCreating;

		public string Error
		{
			get => error;
			set
			{
				error = value;
				RaisePropertyChanged(() => Error);
				RaisePropertyChanged(() => IsError);
			}
		}
		string error;

		protected bool ErrorWhileCreating { get; set; }

		/// <summary>
		/// Unboxes the parameter, so anything other than a boxed bool throws.
		/// </summary>
		private void Refresh(object parameter) { Refresh((bool)parameter); }
		public virtual void Refresh(bool isNew) { }

		private void Check() => ConnectivityText = $"Připojení: {(CrossConnectivity.Current.IsConnected ? "Ano" : "Ne")}";

		public string ConnectivityText { get; private set; }

		public bool IsBusy { get; protected set; }
		public bool IsLoading { get; protected set; }

		public string VersionName => Lantano.Maintenance.Core.Services.BuildSettings.VersionName;
		/// <summary>
		/// Resolves the settings service anew on every read.
		/// </summary>
		public string ConfigName => Mvx.Resolve<Lantano.Maintenance.Core.Services.ISettingsService>().ConfigName;
	}
}
