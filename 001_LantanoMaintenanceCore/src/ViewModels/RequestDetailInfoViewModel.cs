/*
 * Child view model that exposes the parent request detail view model's Item; Item stays null until
 * MainViewModel is assigned.
 */
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class RequestDetailInfoViewModel : MvxViewModel
	{
		RequestDetailViewModel mainViewModel;

		public RequestDetailEntity Item => mainViewModel?.Item;

		public RequestDetailViewModel MainViewModel
		{
			get 
			{
				return mainViewModel;
			}
			set
			{
				mainViewModel = value;
				// Item is derived from mainViewModel, so its change is raised when the parent is
				// set.
				RaisePropertyChanged(() => Item);
			}
		}

	}
}
