/*
 * Drives the finish-task detail screen: Init stores the task id, and Refresh(true) loads the
 * cached FinishTaskEntity and then fills its DMS list and metrics value from the service. The
 * Load*List methods fill the entity's pick lists on demand; a list that already has entries is
 * reused, and the caller's callback runs only after a successful load. SetValue("AddRelated")
 * checks a picked task with the service and appends it as a related task. Three child view models
 * show the same entity through MainViewModel. Each is wired only after a load succeeds, and until
 * then its Item stays null.
 */
using System;
using System.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Messages;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.ViewModels
{
    /// <summary>
    /// Acts as a value-picker source. Only SetValue with the name "AddRelated" does any work here.
    /// </summary>
    public class FinishTaskDetailViewModel : BaseViewModel, IValuePickerSource
    {
        /// <summary>
        /// Set by Init and read by Refresh, so Init must run before Refresh(true) or the cache
        /// lookup and the DMS request both get a null id.
        /// </summary>
        string id;
        public FinishTaskEntity Item { get; private set; }

        /// <summary>
        /// The child view models start with no MainViewModel, so their Item is null until the first
        /// successful Refresh(true) wires them.
        /// </summary>
        public FinishTaskDetailViewModel()
        {
            DetailViewModel = new FinishTaskDetailDetailViewModel();
            RelatedViewModel = new FinishTaskDetailRelatedViewModel();
            DmsViewModel = new FinishTaskDetailDmsViewModel();
        }

        public void Init(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// With isNew false nothing is fetched and bindings simply re-read Item. With isNew true
        /// the load runs in an async lambda, so Refresh returns at the lambda's first await, before
        /// the data has arrived.
        /// </summary>
        public override void Refresh(bool isNew)
        {
            if (!isNew)
            {
                RaisePropertyChanged(() => Item);
                return;
            }

            Action loadFinishTask = async () =>
            {
                try
                {
                    // The entity must already be in the cache. The steps after this line
                    // dereference Item, so a missing entry surfaces as an exception that
                    // HandleException receives.
                    Item = EntityCache<FinishTaskEntity>.Instance.GetEntity(id);

                    await Service.CheckAccessibility();
                    var list = await Service.GetDMSList(id);

                    // An in-progress DMS item from WorkInfo belongs to this task only when its
                    // ParentId equals this id. Otherwise dms stays null and the server list is
                    // taken as is.
                    DmsEntity dms = WorkInfo.Instance.ParentId == id ? WorkInfo.Instance.Item : null;

                    // The list is cleared first so a repeated Refresh(true) does not duplicate
                    // entries.
                    Item.DmsList.Clear();
                    foreach (XElement x in list)
                    {
                        DmsEntity entity = new DmsEntity(x);
                        // When a server row has the same Id as the local in-progress item, the
                        // local instance replaces it, so its state is kept. With dms null, dms?.Id
                        // is null and only a row whose Id is also null would match.
                        if (entity.Id == dms?.Id)
                            entity = dms;
                        Item.DmsList.Add(entity);
                    }
                    // A local item that the server has not returned yet is still appended at the
                    // end, so it is never lost from the list.
                    if (dms != null && !Item.DmsList.Any(e => e.Id == dms.Id)) Item.DmsList.Add(dms);

                    // Only metrics-reading tasks need the previous value, which is fetched by
                    // TaskId.
                    if (Item.IsMetricsReading)
                    {
                        MetricsReading reading = Item.MetricsReadingItem;
                        reading.PrevValue = await Service.GetLastMetrics(Item.TaskId);
                    }

                    // Each child's MainViewModel setter raises its own "Item" change, so child
                    // bindings refresh only after all the data above is in place.
                    DetailViewModel.MainViewModel = this;
                    RelatedViewModel.MainViewModel = this;
                    DmsViewModel.MainViewModel = this;

                    RaisePropertyChanged("Item");
                }
                catch (Exception x)
                {
                    HandleException(x, isNew);
                }
                finally
                {
                    IsLoading = false;
                }
            };
            // IsLoading is set before the lambda starts, so it is already true when Refresh
            // returns. The finally block clears it whether the load succeeds or fails.
            IsLoading = true;
            loadFinishTask();
        }

        /// <summary>
        /// The type list is fetched once per entity. Later calls find it filled and invoke
        /// successed at once. On failure successed is not called and IsBusy is still reset.
        /// </summary>
        public void LoadWorkTypeList(Action successed)
        {
            if (Item.WorkTypeList.Count > 0)
            {
                successed();
                return;
            }

            Action loadWorkTypeList = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    var list = await Service.GetWorkTypeList(Item.TaskId);
                    foreach (XElement x in list)
                    {
                        Item workType = new Item(x, "FirstChar");
                        Item.WorkTypeList.Add(workType);
                    }

                    successed();
                }
                catch (Exception x)
                {
                    HandleException(x, false);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            IsBusy = true;
            loadWorkTypeList();
        }

        public void LoadWorkReasonList(Action successed)
        {
            // Reasons depend on the chosen work type. Without one the method returns silently and
            // never calls successed.
            if (Item.WorkType == null) return;

            if (Item.WorkReasonList.Count > 0)
            {
                successed();
                return;
            }

            Action loadWorkReasonList = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    var list = await Service.GetWorkReasonList(Item.WorkType.ID, Item.TaskId);
                    foreach (XElement x in list)
                    {
                        Item reason = new Item(x);
                        Item.WorkReasonList.Add(reason);
                    }

                    successed();
                }
                catch (Exception x)
                {
                    HandleException(x, false);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            IsBusy = true;
            loadWorkReasonList();
        }

        public void LoadSerialNoList(Action successed)
        {
            // Serial numbers are loaded only when the entity shows them. Otherwise successed is
            // never invoked.
            if (!Item.ShowSerialNo) return;

            if (Item.SerialNoList.Count > 0)
            {
                successed();
                return;
            }

            Action loadSerialNoList = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    var list = await Service.GetSerialNoList(Item.CatID);
                    foreach (XElement x in list)
                    {
                        Item serialNo = new Item(x);
                        Item.SerialNoList.Add(serialNo);
                    }

                    successed();
                }
                catch (Exception x)
                {
                    HandleException(x, false);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            IsBusy = true;
            loadSerialNoList();
        }

        public void LoadLocationList(bool newLocation, Action successed)
        {
            // An empty CatID stops the call unless this is a new-location request on a stock move.
            // Example: CatID "" with newLocation true and IsStockMove true goes on to load.
            if (string.IsNullOrEmpty(Item.CatID) && (!newLocation || !Item.IsStockMove)) return;
            // Only the new-location list is cached. The regular location list is cleared and
            // fetched again on every call.
            if (newLocation && Item.NewLocationList.Count > 0)
            {
                successed();
                return;
            }
            if (!newLocation)
                Item.LocationList.Clear();

            Action loadLocationList = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    // The first argument is 4 for a new location. Otherwise it is 0 for stock-in,
                    // 1 for stock-out and 2 for anything else. Example: newLocation false,
                    // IsStockIn false and IsStockOut true send 1.
                    var list = await Service.GetLocationList(newLocation ? 4 : Item.IsStockIn ? 0 : Item.IsStockOut ? 1 : 2, Item.CatID, Item.SerialNo);
                    foreach (XElement x in list)
                    {
                        LocationItem location = new LocationItem(x);
                        if (newLocation)
                            Item.NewLocationList.Add(location);
                        else
                            Item.LocationList.Add(location);
                    }
                    successed();
                }
                catch (Exception x)
                {
                    HandleException(x, false);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            IsBusy = true;
            loadLocationList();
        }

        public FinishTaskDetailDetailViewModel DetailViewModel { get; private set; }
        public FinishTaskDetailRelatedViewModel RelatedViewModel { get; private set; }
        public FinishTaskDetailDmsViewModel DmsViewModel { get; private set; }

        public object GetValue(string valueName)
        {
            return null;
        }

        public ValuePickerResult SetValue(string valueName, object value)
        {
            // The name is compared case-insensitively. Any other name does nothing and still gets
            // the success result below.
            if (string.Compare(valueName, "AddRelated", StringComparison.OrdinalIgnoreCase) == 0)
            {
                TaskItem task = (TaskItem)value;
                // The async lambda runs on after SetValue has returned, so its outcome reaches the
                // UI through Error or HandleException and not through the returned result.
                Action addRelate = async () =>
                {
                    try
                    {
                        await Service.CheckAccessibility();
                        var result = await Service.CanRelateTask(task.ID, Item.TaskId);
                        // A refused relation puts the service message in Error and adds nothing.
                        // IsBusy is still cleared by the finally block.
                        if (!result.Success)
                        {
                            Error = result.Message;
                            return;
                        }

                        var extInfo = await Service.GetTaskExtInfo(task.ID);
                        var relatedTask = new RelatedTaskEntity(Item, extInfo, true);
                        // Part rows are fetched only for tasks flagged with parts, and variant
                        // rows only for variant tasks. Each list is filled before the task joins
                        // the entity.
                        if (relatedTask.HasTaskPart)
                        {
                            var list = await Service.GetTaskPartList(relatedTask.ID, String.Empty, false);
                            foreach (XElement row in list)
                                relatedTask.TaskPartList.Add(new TaskPartEntity(Item, row));
                        }

                        if (relatedTask.IsVariant)
                        {
                            var list = await Service.GetVariantList(relatedTask.ParentCirId);
                            foreach (XElement row in list)
                                relatedTask.VariantList.Add(new VariantItem(row));
                        }

                        Item.RelatedTaskExtList.Add(relatedTask);
                        // After appending the task, the entity is told through its own SetValue
                        // with "NotifyChanged".
                        Item.SetValue("NotifyChanged", null);
                    }
                    catch (Exception x)
                    {
                        HandleException(x, false);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                };
                IsBusy = true;
                addRelate();
            }

            // Always returns success, because the service checks above complete only later.
            return new ValuePickerResult(true, "");
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
        }
    }

    /// <summary>
    /// Shows the parent's entity to the detail tab. Item forwards to MainViewModel.Item, so it
    /// tracks whatever the parent currently holds.
    /// </summary>
    public class FinishTaskDetailDetailViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        FinishTaskDetailViewModel mainViewModel;
        public FinishTaskEntity Item => mainViewModel?.Item;

        public FinishTaskDetailViewModel MainViewModel
        {
            get { return mainViewModel; }
            set
            {
                mainViewModel = value;
                // Assigning the parent raises "Item" because Item is computed from it and has no
                // setter of its own.
                RaisePropertyChanged("Item");
            }
        }
    }

    /// <summary>
    /// Same forwarding pattern as the detail child, for the related-tasks tab.
    /// </summary>
    public class FinishTaskDetailRelatedViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        FinishTaskDetailViewModel mainViewModel;
        public FinishTaskEntity Item => mainViewModel?.Item;

        public FinishTaskDetailViewModel MainViewModel
        {
            get { return mainViewModel; }
            set
            {
                mainViewModel = value;
                RaisePropertyChanged("Item");
            }
        }
    }

    /// <summary>
    /// Same forwarding pattern, for the DMS tab.
    /// </summary>
    public class FinishTaskDetailDmsViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        FinishTaskDetailViewModel mainViewModel;
        public FinishTaskEntity Item => mainViewModel?.Item;

        public FinishTaskDetailViewModel MainViewModel
        {
            get { return mainViewModel; }
            set
            {
                mainViewModel = value;
                RaisePropertyChanged("Item");
            }
        }
    }
}
