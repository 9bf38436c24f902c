/*
 * Loads the finish list from the web service into the shared EntityCache and exposes that cache as
 * the list the view binds to. Before each entry is cached, it is enriched with its related tasks,
 * and with variants and work reasons when those apply. Refresh(false) only re-notifies the
 * existing cache, while Refresh(true) clears it and reloads. Every entity receives a callback that
 * opens its detail view model by id, and FinishAllowed gates FinishMaintenance, which navigates to
 * duration entry.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Converters;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;
using Lantano.Maintenance.Core.Extensions;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class MaintenanceFinishListViewModel : BaseViewModel
    {
        private readonly IMmsWebService service;

        public MaintenanceFinishListViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();
        }
        /// <summary>
        /// When isNew is false, no service calls are made: the cache raises its change notification
        /// and ListItems is re-raised so views re-read entities edited elsewhere.
        /// </summary>
        public override async void Refresh(bool isNew)
        {
            if (!isNew)
            {
                EntityCache<MaintenanceFinishEntity>.Instance.NotifyCollectionChanged();
                RaisePropertyChanged(() => ListItems);
                return;
            }

            IsLoading = true;
            // The cache is cleared before the try, so a failed reload leaves only the entries
            // cached before the failure, never the previous list.
            EntityCache<MaintenanceFinishEntity>.Instance.Clear();
            try
            {
                try
                {
                    await service.CheckAccessibility();

                    var xml = await service.GetMaintenanceFinishList();

                    // This one callback is shared by every entity; invoking it with an entity id
                    // navigates to the detail view model, passing the id inside an anonymous
                    // object.
                    Action<string> action = i => ShowViewModelEx<MaintenanceFinishDetailViewModel>(new { id = i });

                    foreach (var item in xml)
                    {
                        var entity = new MaintenanceFinishEntity(item, action);

                        // The calls are awaited one after another, so N entries cost between N and
                        // 3N calls after the list fetch.
                        var relatedTaskList = await service.GetRelatedTaskList(entity.TaskId);
                        foreach (var tItem in relatedTaskList)
                        {
                            var taskItem = new RelatedTaskEntity(entity, tItem);
                            entity.RelatedTaskList.Add(taskItem);
                        }

                        if (entity.IsVariant)
                        {
                            var variantList = await service.GetVariantList(entity.ParentCirId);
                            foreach (var vItem in variantList)
                            {
                                var variant = new Item(vItem);
                                entity.VariantList.Add(variant);
                            }
                            // This is called only after VariantList has been filled.
                            entity.BindSelectedVariant();
                        }

                        if (entity.IsReasonMandatory)
                        {
                            var reasonList = await service.GetWorkReasonList(entity.ID, null);
                            foreach (var rItem in reasonList)
                            {
                                var reason = new Item(rItem);
                                entity.WorkReasonList.Add(reason);
                            }
                            entity.BindSelectedReason();
                        }

                        // Entries are keyed by entity ID and appear in ListItems only once added
                        // here.
                        EntityCache<MaintenanceFinishEntity>.Instance.AddEntity(entity.ID, entity);
                    }

                    // This is raised once, after the loop; if an exception stops the loop, the
                    // entries cached so far stay but this notification is skipped.
                    RaisePropertyChanged(() => ListItems);
                }
                catch (Exception e)
                {
                    // The isNew false path returned earlier, so any load failure sets
                    // ErrorWhileCreating to true.
                    ErrorWhileCreating = isNew;
                    Error = e.Message;
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        public IReadOnlyCollection<MaintenanceFinishEntity> ListItems
        {
            get
            {
                return EntityCache<MaintenanceFinishEntity>.Instance;
            }
        }

        /// <summary>
        /// This is true when any cached entity reports a change, and false for an empty cache.
        /// </summary>
        public bool Changed
        {
            get
            {
                return EntityCache<MaintenanceFinishEntity>.Instance.Any(e => e.Changed);
            }
        }

        public void FinishMaintenance()
        {
            ShowViewModelEx<FillDurationViewModel>();
        }

        /// <summary>
        /// An empty list gives false; otherwise every entity must be IsReady, so three entries with
        /// one not ready give false.
        /// </summary>
        public bool FinishAllowed()
        {
            if (ListItems.Count == 0)
                return false;
            foreach (var item in ListItems)
            {
                if (!item.IsReady)
                    return false;
            }
            return true;
        }
    }
}
