/*
 * Loads the storno list from the web service into the shared EntityCache and exposes that cache as
 * the bound list. Refresh clears the cache and starts the load. Each entity receives a callback
 * that opens MaintenanceStornoDetailViewModel with its id. Failures set Error, and set
 * ErrorWhileCreating to isNew.
 */
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class MaintenanceStornoListViewModel : BaseViewModel
    {
        private IMmsWebService service = null;

        public MaintenanceStornoListViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();
        }

        public override void Refresh(bool isNew)
        {
            // The async lambda is typed as Action, so Invoke returns at the first await and
            // Refresh finishes before data arrives; only IsLoading and the ListItems change notice
            // report completion.
            Action taskJobs = async () =>
            {
                try
                {
                    await service.CheckAccessibility(); // to pro lepsi reakci appky pri zruseni sitoveho pripojeni
                    var result = await service.GetMaintenanceStornoList();
                    Action<string> action = id => ShowViewModelEx<MaintenanceStornoDetailViewModel>(new { id = id });
                    foreach (var element in result)
                    {
                        var entity = new MaintenanceStornoEntity(element, action);
                        EntityCache<MaintenanceStornoEntity>.Instance.AddEntity(entity.ID, entity);
                    }
                    RaisePropertyChanged(() => ListItems);
                }
                catch (Exception ex) 
                {
                    ErrorWhileCreating = isNew;
                    Error = ex.Message;
                }
                finally
                {
                    IsLoading = false;
                }
            };

            IsLoading = true;
            // The cache is emptied synchronously before loading, so the list stays empty if the
            // load fails.
            EntityCache<MaintenanceStornoEntity>.Instance.Clear();
            taskJobs.Invoke();
        }

        public IReadOnlyCollection<MaintenanceStornoEntity> ListItems
        {
            // Returns the static cache instance itself, so every instance of this view model reads
            // the same items.
            get { return EntityCache<MaintenanceStornoEntity>.Instance; }
        }
    }
}
