/*
 * Loads an order's detail so that a maintenance task can be started, either as a coaction or as a
 * normal start, and then starts it. Init records the order id and the coaction flag, and later
 * steps use both. Refresh wraps the order in a StartTaskDetailEntity, then fills approving
 * persons, variants and documents, and merges in a document held by WorkInfo. The two child view
 * models read that same entity through MainViewModel, which is assigned only after loading, so
 * their Item stays null until then. StartMaintenance first asks the service whether starting is
 * allowed and shows the returned message instead of starting when it is not.
 */
namespace Lantano.Maintenance.Core.ViewModels
{
    using MvvmCross.Core.ViewModels;
    using Messages;
    using Lantano.Maintenance.Core.Entities;
    using System;
    using System.Linq;

    public class StartTaskDetailViewModel : BaseViewModel
    {
        private string id;
        private bool asCoaction;

        public StartTaskDetailViewModel()
        {
            this.DetailViewModel = new StartTaskDetailDetailViewModel();
            this.DmsViewModel = new StartTaskDetailDmsViewModel();
        }

        public void Init(string id, bool asCoaction)
        {
            this.id = id;
            this.asCoaction = asCoaction;
        }

        /// <summary>
        /// A refresh that is not new skips loading but still raises Item, so bound views re-read
        /// the current entity.
        /// </summary>
        public override void Refresh(bool isNew)
        {
            if (!isNew)
            {
                RaisePropertyChanged(() => this.Item);
                return;
            }

            Action getData = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();

                    var xOrder = await this.Service.GetOrderDetail(id);
                    this.Item = new StartTaskDetailEntity(xOrder, id, asCoaction);

                    // Approving persons are fetched only when approval is required and the entity
                    // built from the order holds none yet.
                    if (this.Item.ApproveNeeded && this.Item.ApprovingPersonList.Count == 0)
                    {
                        var approvingPersonList = await this.Service.GetApprovingPersonList(this.Item.TaskID, true);

                        foreach (var element in approvingPersonList)
                        {
                            Person person = new Person(element);
                            this.Item.ApprovingPersonList.Add(person);
                        }
                    }

                    
                    // Variants are requested by the entity's ParentCirId, not by the order id.
                    if (this.Item.IsVariant)
                    {
                        var variantList = await this.Service.GetVariantList(this.Item.ParentCirId);
                        
                        foreach(var element in variantList)
                        {
                            VariantItem variantItem = new VariantItem(element);
                            this.Item.AddVariant(variantItem);
                        }
                    }

                    var dmsList = await this.Service.GetDMSList(id);

                    // A document held in WorkInfo belongs to this order only when its ParentId
                    // matches; otherwise workingDms is null and no list entry is replaced.
                    var workingDms = WorkInfo.Instance.ParentId == id ? WorkInfo.Instance.Item : null;

                    // Each service document becomes a DmsEntity, except the one whose Id matches
                    // the working document; the WorkInfo instance is added in its place. For
                    // example, if the service returns A and B and WorkInfo holds B, the list holds
                    // a new A and WorkInfo's B.
                    foreach (var element in dmsList)
                    {
                        var dms = new DmsEntity(element);
                        if (dms.Id == workingDms?.Id)
                        {
                            dms = workingDms;
                        }
                        this.Item.DmsList.Add(dms);
                    }

                    // A working document that the service did not return is appended at the end.
                    // For example, if the service returns A and B and WorkInfo holds C, the list
                    // becomes A, B, C.
                    if (workingDms != null && !this.Item.DmsList.Any(e => e.Id == workingDms.Id))
                    {
                        this.Item.DmsList.Add(workingDms);
                    }

                    // Each child raises its own Item change when MainViewModel is set, and this
                    // happens before the parent raises Item below.
                    this.DetailViewModel.MainViewModel = this;
                    this.DmsViewModel.MainViewModel = this;

                    RaisePropertyChanged(() => this.Item);
                }
                catch (Exception e)
                {
                    this.HandleException(e, isNew);
                }
                finally
                {
                    this.IsLoading = false;
                }
            };

            this.IsLoading = true;
            getData();
        }

        public StartTaskDetailEntity Item { get; private set; }

        public StartTaskDetailDetailViewModel DetailViewModel { get; private set; }

        public StartTaskDetailDmsViewModel DmsViewModel { get; private set; }

        public void StartMaintenance(Action successfullyStarted, Action<string> showMsg)
        {

            Action sendData = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();

                    // Both the check and the start depend on asCoaction. A coaction is checked by
                    // TaskID and started with StartCoaction; otherwise the check uses the order id
                    // and the start passes the selected variant id, or null when no variant is
                    // selected.
                    CanStartTaskResult result;
                    if (asCoaction)
                    {
                        result = await this.Service.CanStartMaintenanceByCir(this.Item.TaskID);
                    }
                    else
                    {
                        result = await this.Service.CanStartMaintenance(this.id);
                    }

                    // When the check fails, showMsg receives the service's message, and neither a
                    // start call nor successfullyStarted runs; finally still clears IsBusy.
                    if (!result.Success)
                    {
                        showMsg(result.Message);
                        return;
                    }

                    if (asCoaction)
                    {
                        await this.Service.StartCoaction(id, this.Item.ApproveById);
                    }
                    else
                    {
                        await this.Service.StartMaintenance(id, this.Item.ApproveById, this.Item.SelectedVariant?.ID);
                    }
                    
                    successfullyStarted();
                }
                catch (Exception e)
                {
                    this.HandleException(e, false);
                }
                finally
                {
                    this.IsBusy = false;
                }
            };

            this.IsBusy = true;
            sendData();
        }
    }

    /// <summary>
    /// Gives a detail view the parent's entity. Item has no field of its own and is null until
    /// MainViewModel is assigned.
    /// </summary>
    public class StartTaskDetailDetailViewModel : MvxViewModel
    {
        private StartTaskDetailViewModel mainViewModel;

        public StartTaskDetailEntity Item => this.mainViewModel?.Item;

        public StartTaskDetailViewModel MainViewModel
        {
            get
            {
                return this.mainViewModel;
            }
            set
            {
                this.mainViewModel = value;
                this.RaisePropertyChanged(() => this.Item);
            }
        }
    }

    /// <summary>
    /// Gives the document view the same entity as the detail view. The setter raises Item because
    /// Item is computed from the parent and nothing else would notify bindings of the change.
    /// </summary>
    public class StartTaskDetailDmsViewModel : MvxViewModel
    {
        private StartTaskDetailViewModel mainViewModel;

        public StartTaskDetailEntity Item => this.mainViewModel?.Item;

        public StartTaskDetailViewModel MainViewModel
        {
            get
            {
                return this.mainViewModel;
            }
            set
            {
                this.mainViewModel = value;
                this.RaisePropertyChanged(() => this.Item);
            }
        }
    }
}
