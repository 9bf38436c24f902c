/*
 * Holds one started-task detail entity for the DMS tab and raises a change notification on Item
 * whenever it is assigned.
 */
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StartedTaskDetailDmsViewModel : MvxViewModel
    {
        StartedTaskDetailEntity item;
        public StartedTaskDetailEntity Item
        {
            get { return item; }
            set
            {
                item = value;
                RaisePropertyChanged(() => Item);
            }
        }
    }
}
