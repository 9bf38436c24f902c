/*
 * Gives the location view the stock detail entity of its parent StockDetailViewModel. The entity's
 * LocationList is filled by the parent before this link is assigned.
 */
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StockDetailLocationViewModel : MvxViewModel
    {
        private StockDetailViewModel mainViewModel;

        public StockDetailEntity Item
        {
            get { return mainViewModel?.Item; }
        }

        public StockDetailViewModel MainViewModel
        {
            get
            {
                return mainViewModel;
            }
            set
            {
                mainViewModel = value;
                RaisePropertyChanged(()=>Item);
            }
        }
    }
}
