/*
 * Fills an observable list of started maintenances from the web service and wires each row to open
 * its detail view. Refresh empties the list synchronously. It then asynchronously checks
 * accessibility, fetches the entries and appends one StartedMaintenanceEntity per entry.
 */
using System;
using System.Collections.ObjectModel;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Services;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StartedMaintenanceListViewModel : BaseViewModel
    {
        private IMmsWebService service;
        /// <summary>
        /// Created once and never replaced, so bindings to ListItems stay valid across refreshes.
        /// </summary>
        private ObservableCollection<StartedMaintenanceEntity> listItems = new ObservableCollection<StartedMaintenanceEntity>();

        public StartedMaintenanceListViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();
        }

        public ObservableCollection<StartedMaintenanceEntity> ListItems
        {
            get
            {
                return listItems;
            }
        }

        public override void Refresh(bool isNew)
        {
            Action task = async () =>
                {
                    try
                    {
                        await service.CheckAccessibility();

                        var entries = await service.GetStartedMaintenanceList();

                        // Every row receives this action. When a row invokes it with its id, the
                        // anonymous object's property name id matches the id parameter of
                        // StartedMaintenanceDetailViewModel.Init.
                        Action<string> action = (i) =>
                            {
                                ShowViewModelEx<StartedMaintenanceDetailViewModel>(new { id = i });
                            };

                        foreach (var item in entries)
                        {
                            // Items are added one at a time, and each addition raises its own
                            // collection change.
                            ListItems.Add(new StartedMaintenanceEntity(item, action));
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorWhileCreating = isNew;
                        Error = e.Message;
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                };
            
            IsLoading = true;
            // Cleared before the task starts, so old rows disappear at once. If the fetch fails,
            // the list stays empty or only partly filled.
            listItems.Clear();
            task();
        }
    }
}
