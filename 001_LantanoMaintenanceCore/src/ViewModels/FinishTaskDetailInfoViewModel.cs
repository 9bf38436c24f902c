/*
 * Child view model that exposes the parent finish task detail view model's Item; Item stays null
 * until MainViewModel is assigned.
 */
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class FinishTaskDetailInfoViewModel : MvxViewModel
	{
		FinishTaskDetailViewModel mainViewModel;

		public FinishTaskEntity Item => mainViewModel?.Item;

		public FinishTaskDetailViewModel MainViewModel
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
