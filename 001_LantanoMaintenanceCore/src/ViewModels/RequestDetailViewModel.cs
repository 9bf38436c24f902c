/*
 * Drives the request detail screen: Refresh loads the request from the service once per new
 * display, adds priorities, variants and attached documents to the new RequestDetailEntity, then
 * hands this view model to two child view models that read Item through it. OrderRequest,
 * SaveOrder and the two list loaders act on that same Item, so Refresh must have completed first.
 * Each server action runs in an async lambda invoked as a fire-and-forget Action; it calls
 * CheckAccessibility first, sends failures to HandleException and clears IsLoading or IsBusy in
 * finally. Callers learn of success only through the callbacks they pass in.
 */
namespace Lantano.Maintenance.Core.ViewModels
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;
    using Lantano.Maintenance.Core.Databaze;
    using Lantano.Maintenance.Core.Entities;

    public class RequestDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Request key set by Init; the detail, document, order, save and refresh calls all send
        /// it, so Init must run before Refresh.
        /// </summary>
        private string id;

        public RequestDetailViewModel()
        {
            this.DetailViewModel = new RequestDetailDetailViewModel();
            this.DmsViewModel = new RequestDetailDmsViewModel();
        }

        public void Init(string id)
        {
            this.id = id;
        }

        public override void Refresh(bool isNew)
        {
            // Returning early when isNew is false keeps the loaded Item, including edits not yet
            // saved, when the screen is only shown again.
            if (isNew == false)
            {
                return;
            }

            // Stored as an Action, so load() returns at its first await and Refresh does not wait
            // for it; the try/catch inside is the only place its errors are handled.
            Action load = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();
                    XElement xmlRequestDetail = await this.Service.GetRequestDetail(this.id);
                    this.Item = new RequestDetailEntity(xmlRequestDetail, this.id);
                    // The handler is attached to the new entity, so a change of its Changed flag
                    // re-evaluates EnableButton; SaveOrder refreshes this same object in place, so
                    // the subscription stays attached.
                    this.Item.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "Changed")
                        {
                            this.RaisePropertyChanged("EnableButton");
                        }
                    };
                    // Priorities are fetched only when the request may be edited; a read-only
                    // request gets none.
                    if (this.Item.AllowEdit)
                    {
                        foreach (XElement element in await this.Service.GetPriorityList())
                        {
                            Item priority = new Item(element);
                            this.Item.AddPriority(priority);
                        }
                    }

                    // Variants come from the parent record named by ParentCirId, not from this
                    // request's id.
                    if (this.Item.IsVariant)
                    {
                        foreach (XElement element in await this.Service.GetVariantList(this.Item.ParentCirId))
                        {
                            VariantItem variant = new VariantItem(element);
                            this.Item.AddVariant(variant);
                        }
                    }

                    {
                        var dmsList = await this.Service.GetDMSList(this.id);
                        // The document held in WorkInfo is merged only when its ParentId equals
                        // this request's id; otherwise workingDms stays null.
                        var workingDms = WorkInfo.Instance.ParentId == this.id ? WorkInfo.Instance.Item : null;
                        foreach (var element in dmsList)
                        {
                            var dms = new DmsEntity(element);
                            // A server entry with the same Id is replaced by the WorkInfo object
                            // itself, so its local state is shown; if the server does not list it,
                            // it is appended. Example: server ids A, B with working id C give A,
                            // B, C; with working id B they give A and the working B.
                            if (dms.Id == workingDms?.Id)
                                dms = workingDms;
                            Item.DmsList.Add(dms);
                        }
                        if (workingDms != null && !Item.DmsList.Any(e => e.Id == workingDms.Id))
                        {
                            Item.DmsList.Add(workingDms);
                        }
                    }
                    // Assigning the parent makes each child raise a change of its Item, which it
                    // reads through this view model; done last so the children see the fully built
                    // entity.
                    this.DetailViewModel.MainViewModel = this;
                    this.DmsViewModel.MainViewModel = this;
                    this.RaisePropertyChanged(() => this.Item);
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
            // Set before the lambda starts and cleared in its finally on success or failure.
            this.IsLoading = true;
            load();
        }

        public RequestDetailEntity Item { get; private set; }

        public bool EnableButton
        {
            get
            {
                // True for a requested item when the AllowTranOrder setting permits ordering, or
                // for an ordered item with unsaved changes; it reads Item, so it has meaning only
                // after a load.
                return (this.Item.ExtState == ExternalStates.Requested && Settings.AllowTranOrder) ||
                        (this.Item.ExtState == ExternalStates.Ordered && this.Item.Changed);
            }
        }

        public RequestDetailDetailViewModel DetailViewModel { get; private set; }

        public RequestDetailDmsViewModel DmsViewModel { get; private set; }

        public void OrderRequest(Action successfullyOrdered, Action<string> showInfoMsg)
        {
            Action order = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();
                    // The server decides first whether ordering is allowed; on refusal its message
                    // goes to showInfoMsg, successfullyOrdered is not called and finally still
                    // clears IsBusy.
                    CanOrderRequestResult canOrder = await this.Service.CanOrderRequest(this.id);
                    if (!canOrder.Success)
                    {
                        showInfoMsg(canOrder.Message);
                        return;
                    }

                    // Deadline is sent in the round-trip "o" format; each selectable field sends
                    // its ID, or null when nothing is selected.
                    await this.Service.OrderRequest(this.id, this.Item.Deadline.ToString("o"), this.Item.Priority?.ID, this.Item.WhomItem?.ID, this.Item.SelectedVariant?.ID, this.Item.Note, this.Item.IsResExternal, this.Item.CoordinatorItem?.ID, this.Item.Tolerance, this.Item.WorkType?.ID, this.Item.WorkReason?.ID);
                    successfullyOrdered();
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
            order();
        }

        public void SaveOrder(Action successed)
        {
            Action save = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();
                    // Same fields as OrderRequest; afterwards the detail is fetched again and
                    // applied to the existing Item via Refresh, so bindings and the Changed
                    // handler on it stay attached.
                    await this.Service.ChangeOrder(this.id, this.Item.Deadline.ToString("o"), this.Item.Priority?.ID, this.Item.WhomItem?.ID, this.Item.SelectedVariant?.ID, this.Item.Note, this.Item.IsResExternal, this.Item.CoordinatorItem?.ID, this.Item.Tolerance, this.Item.WorkType?.ID, this.Item.WorkReason?.ID);
                    XElement xmlRequestDetail = await this.Service.GetRequestDetail(this.id);
                    this.Item.Refresh(xmlRequestDetail);
                    successed();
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
            save();
        }

        public void LoadWorkTypeList(Action successed)
        {
            // A filled list is reused: successed then runs at once, synchronously, with IsBusy
            // never set.
            if (this.Item.WorkTypeList.Count > 0)
            {
                successed();
                return;
            }

            Action load = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();
                    foreach (XElement element in await this.Service.GetWorkTypeList(this.Item.TaskID))
                    {
                        // Work types are built with the extra "FirstChar" argument, unlike work
                        // reasons.
                        Item workType = new Item(element, new[] { "FirstChar" });
                        this.Item.WorkTypeList.Add(workType);
                    }

                    successed();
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
            load();
        }

        public void LoadWorkReasonList(Action successed)
        {
            // Without a selected work type nothing happens and successed is never called, because
            // reasons are requested by work type ID.
            if (this.Item.WorkType == null)
            {
                return;
            }

            // Once the list has entries it is kept as is, whichever work type is selected later.
            if (this.Item.WorkReasonList.Count > 0)
            {
                successed();
                return;
            }

            Action load = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();
                    foreach (XElement element in await this.Service.GetWorkReasonList(this.Item.WorkType.ID, this.Item.TaskID))
                    {
                        Item workReason = new Item(element);
                        this.Item.WorkReasonList.Add(workReason);
                    }

                    successed();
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
            load();
        }
    }

    /// <summary>
    /// Keeps no copy of the entity and reads Item from the parent, so Item is null until
    /// MainViewModel is set.
    /// </summary>
    public class RequestDetailDetailViewModel : MvxViewModel
    {
        private RequestDetailViewModel mainViewModel;

        public RequestDetailEntity Item => this.mainViewModel?.Item;

        public RequestDetailViewModel MainViewModel
        {
            set
            {
                this.mainViewModel = value;
                this.RaisePropertyChanged(() => this.Item);
            }

            get { return this.mainViewModel; }
        }
    }

    /// <summary>
    /// Same pattern as the detail child, for the document part of the screen.
    /// </summary>
    public class RequestDetailDmsViewModel : MvxViewModel
    {
        private RequestDetailViewModel mainViewModel;

        public RequestDetailEntity Item => this.mainViewModel?.Item;

        public RequestDetailViewModel MainViewModel
        {
            set
            {
                this.mainViewModel = value;
                this.RaisePropertyChanged(() => this.Item);
            }

            get { return this.mainViewModel; }
        }
    }
}
