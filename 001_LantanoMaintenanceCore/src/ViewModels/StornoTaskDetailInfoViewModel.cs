/*
 * Holds the storno task entity for binding; StornoTaskDetailViewModel.Refresh assigns it the same
 * entity it gives the detail child.
 */
using System.Runtime.CompilerServices;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class StornoTaskDetailInfoViewModel : MvxViewModel
	{
        StornoTaskEntity item;
        public StornoTaskEntity Item
        {
            get { return item; }
            set { item = value; RaisePropertyChanged(() => Item); }
        }
	}
}
