/*
 * Loads one stock item by id, together with its locations, and shares it with two child view
 * models. Init must store the id before Refresh runs. Refresh then builds the entity, adds one
 * location item per location using the entity's unit of measure, and only then links the children.
 */
using Lantano.Maintenance.Core.Entities;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StockDetailViewModel : BaseViewModel
    {
        private string id;

        public StockDetailViewModel()
        {
            DetailViewModel = new StockDetailDetailViewModel();
            LocationViewModel = new StockDetailLocationViewModel();
        }

        public void Init(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions. Failures go to
        /// HandleException instead.
        /// </summary>
        public override async void Refresh(bool isNew)
        {
            IsLoading = true;
            try
            {
                await Service.CheckAccessibility();

                XElement row = await Service.GetStockDetail(id);
                // A new entity replaces the old one on every refresh, so locations from an earlier
                // load are not carried over.
                Item = new StockDetailEntity(row, id);

                var locations = await Service.GetStockLocations(id);
                foreach (var location in locations)
                {
                    var locationItem = new LocationItem(location, Item.Uom);
                    Item.LocationList.Add(locationItem);
                }

                // The children are linked only after the entity and its locations are complete, so
                // the Item change they raise shows finished data.
                DetailViewModel.MainViewModel = this;
                LocationViewModel.MainViewModel = this;
                RaisePropertyChanged(()=>Item);
            }
            catch (System.Exception ex)
            {
                HandleException(ex, isNew);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public StockDetailEntity Item { get; private set; }

        public StockDetailDetailViewModel DetailViewModel { get; private set; }
        public StockDetailLocationViewModel LocationViewModel { get; private set; }
    }
}
