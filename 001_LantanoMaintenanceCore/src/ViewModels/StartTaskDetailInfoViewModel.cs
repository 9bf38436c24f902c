/*
 * Child view model that exposes the parent start task detail view model's Item; Item stays null
 * until MainViewModel is assigned.
 */
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class StartTaskDetailInfoViewModel : MvxViewModel
	{
		StartTaskDetailViewModel mainViewModel;

		public StartTaskDetailEntity Item => mainViewModel?.Item;

		public StartTaskDetailViewModel MainViewModel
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
