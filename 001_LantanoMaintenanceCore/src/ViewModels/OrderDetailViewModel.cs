/*
 * Loads one order detail by the id given to Init and adds approving persons and variants when
 * needed. It then hands the same entity to three child view models. Init must run before Refresh
 * or StartMaintenance, because both send the stored id to the service. A Refresh with isNew false
 * does no network work and only re-raises Item. StartMaintenance first asks the service whether
 * the start is allowed. It then calls the order or the coaction start according to Item.IsOrder.
 */
using MvvmCross.Platform;
using System;
using System.Xml.Linq;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class OrderDetailViewModel : BaseViewModel
    {
        private readonly IMmsWebService service;

        /// <summary>
        /// Null until Init is called.
        /// </summary>
        private string id;

        public OrderDetailViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();

            DetailViewModel = new OrderDetailDetailViewModel();
            InfoViewModel = new OrderDetailInfoViewModel ();
            DmsViewModel = new OrderDetailDmsViewModel ();
        }

        public void Init(string id)
        {
            this.id = id;
        }

        public override void Refresh(bool isNew)
        {
            // Bindings re-read the current Item; it stays null if no earlier load has succeeded.
            if (!isNew)
            {
                RaisePropertyChanged(() => Item);
                return;
            }

            // Invoke returns at the first await; IsLoading is set before the call and cleared in
            // finally.
            Action taskJobs = async () =>
            {
                try
                {
                    await service.CheckAccessibility(); // to pro lepsi reakci appky pri zruseni sitoveho pripojeni
                    // Wraps whatever GetOrderDetail returns in a "rows" root element, then
                    // serializes it for OrderDetailEntity to parse.
                    string xml = new XElement("rows", await service.GetOrderDetail(id)).ToString();
                    var item = new OrderDetailEntity(xml);

                    // Approvers are fetched only when approval is required and the parsed detail
                    // listed none.
                    if (item.ApproveNeeded && item.ApprovingPersonList.Count == 0)
                    {
                        var approvingPersonList = await service.GetApprovingPersonList(item.TaskID, true);
                        foreach (var element in approvingPersonList)
                        {
                            Person person = new Person(element);
                            item.ApprovingPersonList.Add(person);
                        }
                    }

                    // Variants are looked up by ParentCirId and added to the entity one at a time.
                    if (item.IsVariant)
                    {
                        var variants = await service.GetVariantList(item.ParentCirId);
                        foreach (XElement variant in variants)
                        {
                            Item newVariant = new Item(variant);
                            item.AddVariant(newVariant);
                        }
                    }

                    // Assigned only after every fetch succeeds, so a failure leaves the previous
                    // Item and child items in place.
                    Item = item;
                    DetailViewModel.Item = item;
                    InfoViewModel.Item = item;
                    DmsViewModel.Item = item;
                    RaisePropertyChanged(() => Item);
                }
                catch (Exception ex)
                {
                    // isNew is always true here, because the false case returned earlier.
                    ErrorWhileCreating = isNew;
                    Error = ex.Message;
                }
                finally
                {
                    IsLoading = false;
                }
            };

            IsLoading = true;
            taskJobs.Invoke();
        }

        public OrderDetailEntity Item { get; private set; }

        public OrderDetailDetailViewModel DetailViewModel { get; private set; }
        public OrderDetailInfoViewModel InfoViewModel { get; private set; }
        public OrderDetailDmsViewModel DmsViewModel { get; private set; }

        /// <summary>
        /// Reads Item, so it depends on a completed Refresh; its progress is reported through
        /// IsBusy rather than IsLoading.
        /// </summary>
        public void StartMaintenance(Action successfullyStarted, Action<string> showInfoMsg)
        {
            Action taskJobs = async () =>
            {
                try
                {
                    await service.CheckAccessibility(); // to pro lepsi reakci appky pri zruseni sitoveho pripojeni
                    // Orders are checked by the stored id, all other items by TaskID.
                    CanStartTaskResult result = (Item.IsOrder) ?
                        await service.CanStartMaintenance(id) :
                        await service.CanStartMaintenanceByCir(Item.TaskID);
                    // On refusal the message goes to showInfoMsg and successfullyStarted is not
                    // called; finally still clears IsBusy.
                    if (!result.Success)
                    {
                        showInfoMsg(result.Message);
                        return;
                    }
                    // Orders pass the selected variant's ID, or null when none is selected; other
                    // items start a coaction with the same id and approver.
                    if (Item.IsOrder)
                        await service.StartMaintenance(id, Item.ApproveById, Item.SelectedVariant?.ID);
                    else
                        await service.StartCoaction(id, Item.ApproveById);
                    successfullyStarted();
                }
                catch (Exception ex)
                {
                    // Unlike Refresh, ErrorWhileCreating is left unchanged here.
                    Error = ex.Message;
                }
                finally
                {
                    IsBusy = false;
                }
            };

            IsBusy = true;
            taskJobs.Invoke();
        }
    }

    /// <summary>
    /// Holds the entity shared by OrderDetailViewModel; the setter raises a change notice even when
    /// the same instance is set again.
    /// </summary>
    public class OrderDetailDetailViewModel : MvxViewModel
    {
        private OrderDetailEntity item;

        public OrderDetailEntity Item
        {
            get { return item; }
            set
            {
                item = value;
                RaisePropertyChanged(() => Item);
            }
        }
    }

    /// <summary>
    /// Same pattern as OrderDetailDetailViewModel, receiving the same entity instance.
    /// </summary>
    public class OrderDetailInfoViewModel : MvxViewModel
    {
        private OrderDetailEntity item;

        public OrderDetailEntity Item
        {
            get { return item; }
            set
            {
                item = value;
                RaisePropertyChanged(() => Item);
            }
        }
    }

    /// <summary>
    /// Same pattern again; all three children point to one OrderDetailEntity.
    /// </summary>
    public class OrderDetailDmsViewModel : MvxViewModel
    {
        private OrderDetailEntity item;

        public OrderDetailEntity Item
        {
            get { return item; }
            set
            {
                item = value;
                RaisePropertyChanged(() => Item);
            }
        }
    }
}
