/*
 * Builds a list of selected finish tasks grouped by worker, then sends each task and its related
 * tasks to the service to finish maintenance. Refresh with isNew true reads the started
 * maintenance's time range, caps its length in minutes and rebuilds ListItems from the task cache;
 * with false it only re-raises the ListItems notification. FinishMaintenance walks that list group
 * by group and drops each task from the cache once its calls succeed, then calls the caller's
 * callback. Both methods start an async lambda without awaiting it, set a busy flag before it and
 * clear the flag in its finally block.
 */
using Lantano.Maintenance.Core.Entities;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class FillDurationViewModel : BaseViewModel
    {
        public override void Refresh(bool isNew)
        {
            if (!isNew)
            {
                RaisePropertyChanged(() => ListItems);
            }
            else
            {
                AllowEditPrice = Settings.IsPriceEditable;
                Action action = async () =>
                {
                    try
                    {
                        await Service.CheckAccessibility();

                        var dateRange = await Service.GetStartedMaintenanceDuration();
                        // The range is end minus start, and Convert.ToInt32 rounds to the nearest
                        // whole minute, with ties going to the even number, so 90.5 minutes
                        // becomes 90.
                        int durationTotalMinutes = Convert.ToInt32(dateRange.Item2.Subtract(dateRange.Item1).TotalMinutes);

                        // 1439 is one minute short of 24 hours, so a 30-hour range (1800 minutes)
                        // is stored as 1439.
                        if (durationTotalMinutes > 1439)
                            durationTotalMinutes = 1439;

                        // Only selected cache entries are used. Each GroupByWorker key becomes one
                        // group that gets the same capped minutes, and the groups are sorted by
                        // GroupName.
                        ListItems = EntityCache<FinishTaskEntity>.Instance.Where(i => i.IsSelected).GroupBy(i => i.GroupByWorker)
                                    .Select(g => new DurationGroupEntity(g.Key, durationTotalMinutes, g.Select(r => r).ToList())).OrderBy(i => i.GroupName).ToList();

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
                };
                // The flag is set before the lambda starts, so the false written in its finally
                // block always comes after it.
                IsLoading = true;
                action();
            }
        }

        public bool AllowEditPrice { get; private set; }

        public List<DurationGroupEntity> ListItems { get; private set; }

        public bool FinishAllowed
        {
            get
            {
                // Every group must allow finishing. An empty list gives true.
                return ListItems.All(i => i.FinishAllowed());
            }
        }

        public void FinishMaintenance(Action successfullyFinished)
        {
            Action action = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    foreach (var group in ListItems)
                    {
                    foreach (var task in group.ListItems)
                    {
                            // A task finished by an earlier try has left the cache and is not sent again.
                            if (EntityCache<FinishTaskEntity>.Instance.GetEntity(task.ID) == null) continue;
                            // Optional references pass null for their ID when they are not set.
                            await Service.FinishMaintenance(task.ID, task.Quantity, task.DefinedPartID, task.VariantID, task.Note, task.CatQuantity, task.Duration, task.MetricsReadingValue, task.MetricsReadingReset, task.WorkType?.ID, task.WorkReason?.ID, task.Price, task.ApproveById, task.SerialNo, task.LocationItem?.ID, task.NewLocationItem?.ID, task.EndDowntime, task.TaskParts);

                            foreach (var relatedTask in task.SelectedRelatedTaskList)
                            {
                                // A related task with no defined parts is finished once, with its
                                // own variant, metrics reading, work type and reason. Otherwise
                                // there is one call per part, using that part's quantity,
                                // duration, price, serial number and location, and sending no
                                // variant or reading.
                                if (relatedTask.DefinedPartList.Count == 0)                       
                                {
                                    await Service.FinishMaintenanceRelated(task.ID, relatedTask.ID, relatedTask.VariantID, null, null, relatedTask.Duration, relatedTask.MetricsReadingValue, relatedTask.MetricsReadingReset, relatedTask.Price, task.ApproveById, relatedTask.SerialNo, relatedTask.LocationItem?.ID, relatedTask.Note, relatedTask.WorkType?.ID, relatedTask.WorkReason?.ID, relatedTask.TaskParts, relatedTask.QuantityByTaskParts);
                            }
                                else
                                {
                                    foreach (var part in relatedTask.DefinedPartList)
                                    {
                                        await Service.FinishMaintenanceRelated(task.ID, relatedTask.ID, null, part.ID, part.Quantity, part.Duration, null, false, part.Price, task.ApproveById, part.SerialNo, part.LocationItem?.ID, relatedTask.Note, null, null, relatedTask.TaskParts, relatedTask.QuantityByTaskParts);
                                    }
                                }
                            }
                            EntityCache<FinishTaskEntity>.Instance.Clear(i => i == task);
                        }
                    }

                    // Each task leaves the cache once its calls have succeeded; a failure goes to
                    // the catch with the unfinished tasks still selected.
                    EntityCache<FinishTaskEntity>.Instance.Clear(i => i.IsSelected);

                    // Runs only after every call and the cache clear have succeeded.
                    successfullyFinished();
                }
                catch (Exception ex)
                {
                    // Passes false as the isNew argument, unlike the Refresh handler, which
                    // forwards its own value.
                    HandleException(ex, false);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            IsBusy = true;
            action();
        }

    }
}
