/*
 * Gives a second page the same history detail entity as its parent HistoryDetailViewModel. Item
 * stays null until MainViewModel is assigned, and that assignment notifies bindings of Item.
 */
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class HistoryDetailDmsViewModel : MvxViewModel
    {
        private HistoryDetailViewModel mainViewModel;

        public HistoryDetailEntity Item
        {
            get { return mainViewModel?.Item; }
        }

        public HistoryDetailViewModel MainViewModel
        {
            get
            {
                return mainViewModel;
            }
            set
            {
                mainViewModel = value;
                RaisePropertyChanged("Item");
            }
        }
    }
}
