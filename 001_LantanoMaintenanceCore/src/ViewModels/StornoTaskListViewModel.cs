/*
 * Reloads the storno task list from the web service into the shared EntityCache and exposes that
 * cache as ListItems. Each entity gets a click action that navigates to StornoTaskDetailViewModel
 * with the string it receives as the id, and that view model reads the entity back from the same
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;
using Lantano.Maintenance.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class StornoTaskListViewModel : BaseViewModel
	{
        private readonly IMmsWebService service;

        public StornoTaskListViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();
        }

        public override async void Refresh(bool isNew)
        {
            IsLoading = true;
            try
            {
                await service.CheckAccessibility();
                // The cache is cleared only after the accessibility check succeeds, so a failed
                // check leaves the previous list in place.
                EntityCache<StornoTaskEntity>.Instance.Clear();

                var list = await service.GetMaintenanceStornoList();
                Action<string> onClick = (i) => ShowViewModelEx<StornoTaskDetailViewModel>(new IdParameter<string>(i));

                foreach (var item in list)
                {
                    var entity = new StornoTaskEntity(item, onClick);
                    EntityCache<StornoTaskEntity>.Instance.AddEntity(entity.ID, entity);
                }

                // A single notification is raised after all entities are added, because ListItems
                // returns the cache itself.
                RaisePropertyChanged(() => ListItems);

            }
            catch (Exception ex)
            {
                ErrorWhileCreating = isNew;
                Error = ex.InnerException?.Message ?? ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public IReadOnlyCollection<StornoTaskEntity> ListItems
		{
            get { return EntityCache<StornoTaskEntity>.Instance; }
		}
	}
}
