/*
 * Shows one cancellable maintenance item taken from the EntityCache by the id given to Init, and
 * shares that same entity with two child view models for the detail and info sections. Refresh
 * fetches approving persons from the web service only when approval is needed and none are
 * attached yet. StopMaintenance refuses items with coaction; otherwise it calls the storno service
 * and reports success through a callback, keeping IsBusy set while the call runs. Init must run
 * before Refresh, because Refresh looks the entity up by id.
 */
using System;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Converters;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;
using Lantano.Maintenance.Core.Extensions;


namespace Lantano.Maintenance.Core.ViewModels
{
    public class MaintenanceStornoDetailViewModel : BaseViewModel
    {
        private IMmsWebService service;
        private string id;

        public MaintenanceStornoDetailViewModel() : base()
        {
            service = Mvx.Resolve<IMmsWebService>();
            DetailViewModel = new MaintenanceStornoDetailDetailViewModel();
            InfoViewModel = new MaintenanceStornoDetailInfoViewModel();
        }

        /// <summary>
        /// Stores the key that Refresh and StopMaintenance both use.
        /// </summary>
        public void Init(string id)
        {
            this.id = id;
        }
        public override async void Refresh(bool isNew)
        {
            try
            {
                IsLoading = true;
                try
                {
                    var item = EntityCache<MaintenanceStornoEntity>.Instance.GetEntity(id);

                    // Fetching only when the list is empty means later refreshes reuse the persons
                    // already attached to the cached entity instead of appending duplicates.
                    if (item.ApproveNeeded && item.ApprovingPersonList.Count == 0)
                    {
                        await service.CheckAccessibility();
                        var xml = await service.GetApprovingPersonList(item.TaskId, true);
                        foreach (var sItem in xml)
                        {
                            var person = new Person(sItem);
                            item.ApprovingPersonList.Add(person);
                        }
                    }

                    // The entity is assigned after the optional fetch, so all three view models
                    // hold the same instance with its persons loaded.
                    Item = item;
                    DetailViewModel.Item = item;
                    InfoViewModel.Item = item;
                    RaisePropertyChanged(() => Item);
                }
                catch (Exception e)
                {
                    // On failure Item keeps its previous value, which is null on the first
                    // refresh.
                    ErrorWhileCreating = isNew;
                    Error = e.Message;
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        public MaintenanceStornoEntity Item
        {
            get;
            private set;
        }

        public MaintenanceStornoDetailDetailViewModel DetailViewModel
        {
            get;
            private set;
        }

        public MaintenanceStornoDetailInfoViewModel InfoViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// With coaction, Error is set to a message naming Item.Coaction and the method returns
        /// without calling the service or the callback.
        /// </summary>
        public void StopMaintenance(Action successfullyStopped)
        {
            if (Item.HasCoaction)
            {
                Error = string.Format("Činnost nelze stornovat z důvodu započaté spolupráce s osobami: {0}.", Item.Coaction);
                return;
            }
            // A local async function lets StopMaintenance return at once; failures become Error,
            // and finally clears IsBusy whether or not the storno succeeded.
            async void Stop()
            {
                try
                {
                    await service.CheckAccessibility();
                    await service.StornoMaintenance(id);
                    // The callback runs only when both service calls complete without throwing.
                    successfullyStopped();
                }
                catch (Exception e)
                {
                    Error = e.Message;
                }
                finally
                {
                    IsBusy = false;
                }
            }

            // IsBusy is set before Stop starts, so it stays true from the start of the call until
            // finally clears it.
            IsBusy = true;
            Stop();
        }
    }

    /// <summary>
    /// Holds the shared entity for the detail section; the setter raises a change so bindings
    /// update when Refresh assigns it.
    /// </summary>
    public class MaintenanceStornoDetailDetailViewModel : MvxViewModel
    {
        private MaintenanceStornoEntity item;

        public MaintenanceStornoEntity Item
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
    /// Holds the same entity for the info section, raising a change on each assignment just as the
    /// detail view model does.
    /// </summary>
    public class MaintenanceStornoDetailInfoViewModel : MvxViewModel
    {
        private MaintenanceStornoEntity item;

        public MaintenanceStornoEntity Item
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
