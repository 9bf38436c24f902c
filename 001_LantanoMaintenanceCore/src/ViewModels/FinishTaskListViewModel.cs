/*
 * Loads the tasks awaiting maintenance completion from the service into a shared entity cache and
 * exposes them as the list for the view. For each task it also fetches variants, related tasks
 * with their parts, a default location, approving persons and the task's own parts. Selection
 * changes on any task re-raise the finish and cancel flags, so bound controls re-evaluate.
 * Finishing navigates to a duration view, while cancelling calls the service per selected task and
 * drops each one from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantano.Maintenance.Core.Entities;

#pragma warning disable 4014

namespace Lantano.Maintenance.Core.ViewModels
{
    public class FinishTaskListViewModel : BaseViewModel
    {
        /// <summary>
        /// Toggled by SwitchShowSelection and pushed to every cached item.
        /// </summary>
        private bool showSelection;

        /// <summary>
        /// Largest StornoMinutesLeft among the loaded tasks, captured together with stornoOffset so
        /// StornoAllowed can add the minutes elapsed since loading.
        /// </summary>
        private int stornoMinutesLeft;
        private DateTime stornoOffset;

        public override void Refresh(bool isNew)
        {
            if (isNew)
            {
                // Local async void so Refresh returns at once while loading continues; errors are
                // caught inside because nothing awaits it.
                async void action()
                {
                    try
                    {
                        IsLoading = true;
                        // The cache is emptied first so a reload rebuilds the list rather than
                        // appending to it.
                        EntityCache<FinishTaskEntity>.Instance.Clear();
                        await Service.CheckAccessibility();
                        var xml = await Service.GetMaintenanceFinishList();
                        // Each entity gets this callback to open its detail view with its own id.
                        Action<string> onEntitySelected = i => ShowViewModelEx<FinishTaskDetailViewModel>(new { id = i });
                        foreach (var x in xml)
                        {
                            var task = new FinishTaskEntity(x, onEntitySelected);
                            // Every created task is subscribed, so selecting or deselecting any
                            // row refreshes both command flags.
                            task.PropertyChanged += (s, e) =>
                            {
                                if (e.PropertyName == nameof(FinishTaskEntity.IsSelected))
                                {
                                    RaisePropertyChanged(() => FinishAllowed);
                                    RaisePropertyChanged(() => StornoAllowed);
                                }
                            };

                            if (task.IsVariant)
                            {
                                var variantList = await Service.GetVariantList(task.ParentCirId);
                                foreach (var v in variantList)
                                {
                                    task.VariantList.Add(new VariantItem(v));
                                }

                                task.BindSelectedVariant();
                            }

                            if (!task.IsStockInOrMove)
                            {
                                var taskRelatedList = await Service.GetRelatedTaskList(task.TaskId);
                                foreach (var t in taskRelatedList)
                                {
                                    var relatedTask = new RelatedTaskEntity(task, t);

                                    if (relatedTask.HasTaskPart)
                                    {
                                        var taskPartList = await Service.GetTaskPartList(relatedTask.ID, string.Empty, false);
                                        foreach (var tp in taskPartList)
                                        {
                                            relatedTask.TaskPartList.Add(new TaskPartEntity(task, tp));
                                        }
                                    }

                                    if (relatedTask.IsVariant)
                                    {
                                        if (task.IsVariant)
                                        {
                                            // A variant related task reuses the parent task's
                                            // already loaded variants instead of fetching them by
                                            // its own ParentCirId.
                                            relatedTask.VariantList.AddRange(task.VariantList);
                                        }
                                        else
                                        {
                                            var variantList = await Service.GetVariantList(relatedTask.ParentCirId);
                                            foreach (var v in variantList)
                                            {
                                                relatedTask.VariantList.Add(new VariantItem(v));
                                            }
                                        }
                                    }

                                    task.RelatedTaskList.Add(relatedTask);
                                }
                            }

                            // A default location is fetched only when none is set, the location is
                            // shown, the task is not a stock-in and the location can be changed.
                            if (task.LocationItem == null && task.ShowLocation && !task.IsStockIn && task.CanChangeLocation)
                            {
                                task.LocationItem = await Service.GetDefaultLocation(task.CatID, task.SerialNo);
                            }

                            if (task.ApproveNeeded)
                            {
                                var approvingList = await Service.GetApprovingPersonList(task.TaskId, false);
                                foreach (var a in approvingList)
                                {
                                    task.AddApprovingPerson(new Person(a));
                                }
                            }

                            var ownTaskPartList = await Service.GetTaskPartList(task.TaskId, task.ID, false);
                            foreach (var tp in ownTaskPartList)
                            {
                                task.TaskPartList.Add(new TaskPartEntity(task, tp));
                            }

                            // A task enters the cache only after all its lookups succeed; if one
                            // throws, that task is left out while tasks added earlier stay.
                            EntityCache<FinishTaskEntity>.Instance.AddEntity(task.ID, task);
                        }

                        // DefaultIfEmpty yields 0 for an empty list, so Max does not throw when no
                        // tasks were returned.
                        stornoMinutesLeft = ListItems.Select(e => e.StornoMinutesLeft).DefaultIfEmpty().Max();
                        stornoOffset = DateTime.Now;

                        RaisePropertyChanged(() => ListItems);
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex, isNew);
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                }
                action();
            }
            else
            {
                // A non-new refresh reloads nothing; it only re-notifies listeners about the
                // cached items.
                EntityCache<FinishTaskEntity>.Instance.NotifyCollectionChanged();
                RaisePropertyChanged(() => ListItems);
            }
        }

        public IReadOnlyCollection<FinishTaskEntity> ListItems => EntityCache<FinishTaskEntity>.Instance;

        public bool Changed => ListItems.Any(e => e.Changed);

        /// <summary>
        /// True only when at least one item is selected and every selected item is ready; for
        /// example, three selected with one not ready gives false.
        /// </summary>
        public bool FinishAllowed => ListItems.Count(i => i.IsSelected) > 0 && !ListItems.Any(i => i.IsSelected && !i.IsReady);

        /// <summary>
        /// Adds the minutes elapsed since loading to stornoMinutesLeft and requires the sum below
        /// 16; with stornoMinutesLeft 10, it is allowed after 3 minutes (13) and not after 6 (16).
        /// </summary>
        public bool StornoAllowed => ListItems.Count(i => i.IsSelected) > 0 && (DateTime.Now.Subtract(stornoOffset).TotalMinutes + stornoMinutesLeft) < 16;

        public void FinishMaintenance()
        {
            // Only navigates; any completion work happens in FillDurationViewModel.
            ShowViewModelEx<FillDurationViewModel>();
        }

        /// <summary>
        /// success runs only after every selected task is cancelled; the first exception stops the
        /// loop and is passed to failed through CoreUtils.HandleException.
        /// </summary>
        public void StornoMaintenance(Action success, Action<string> failed)
        {
            async void action()
            {
                try
                {
                    IsBusy = true;

                    await Service.CheckAccessibility();

                    var entities = ListItems.Where(e => e.IsSelected).ToList();
                    foreach (var entity in entities)
                    {
                        // Cancelled one by one; each leaves the cache once cancelled, so if one
                        // fails the earlier ones are not cancelled again.
                        await Service.StornoMaintenance(entity.ID);
                        EntityCache<FinishTaskEntity>.Instance.Clear(e => e == entity);
                    }

                    // remove from cache.
                    EntityCache<FinishTaskEntity>.Instance.Clear(e => entities.Contains(e));

                    RaisePropertyChanged(() => ListItems);
                    success();
                }
                catch (Exception ex)
                {
                    CoreUtils.HandleException(ex, failed);
                }
                finally
                {
                    IsBusy = false;
                }
            }
            action();
        }

        public void CopyApprovingPerson(FinishTaskEntity entity)
        {
            // Only an approved task has an approver whose bar code can be copied.
            if (!entity.Approved)
            {
                return;
            }

            // If ApproveById matches no listed person, the bar code is null and only tasks listing
            // a person with a null bar code match below.
            var personBarCode = entity.ApprovingPersonList.FirstOrDefault(p => p.ID == entity.ApproveById)?.BarCode;

            var matchTasks = ListItems.Where(e => e.ApproveNeeded && !e.Approved && e.ApprovingPersonList.Exists(p => p.BarCode == personBarCode)).ToList();
            foreach (var finishTaskEntity in matchTasks)
            {
                // Each matching task that still needs approval and lists the same person gets that
                // bar code set through its Approval value.
                finishTaskEntity.SetValue("Approval", personBarCode);
            }
        }

        public void SwitchShowSelection()
        {
            showSelection = !showSelection;
            // Showing selection deselects every item, and hiding it selects them all; after one
            // call from the initial state, all items show checkboxes and none is selected.
            foreach (var item in EntityCache<FinishTaskEntity>.Instance)
            {
                item.ShowSelection = showSelection;
                item.IsSelected = !showSelection;
            }
        }
    }
}
