/*
 * Holds a started task detail entity for binding, and raises a change notification for Item
 * whenever it is assigned.
 */
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StartedTaskDetailInfoViewModel : MvxViewModel
    {
        StartedTaskDetailEntity item;
        public StartedTaskDetailEntity Item
        {
            get { return item; }
            set { item = value; RaisePropertyChanged(() => Item); }
        }
    }
}
