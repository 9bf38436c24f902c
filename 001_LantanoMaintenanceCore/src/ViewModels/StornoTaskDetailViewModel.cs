/*
 * Shows one storno task looked up by id in the shared EntityCache, which the list view model fills
 * before navigating here. Init must run before Refresh, because Refresh uses the stored id.
 * Refresh loads approving persons from the web service only when approval is needed and none are
 * loaded yet, then gives the same entity to the detail and info child view models. StopMaintenance
 * calls the service to cancel the task unless coaction has started, and reports success through
 * its callback.
 */
using System;
using Lantano.Maintenance.Core.Services;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StornoTaskDetailViewModel : BaseViewModel
    {
        private readonly IMmsWebService service;

        public StornoTaskDetailViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();

            DetailViewModel = new StornoTaskDetailDetailViewModel();
            InfoViewModel = new StornoTaskDetailInfoViewModel();
        }

        public void Init(string id)
        {
            this.id = id;
        }

        string id;

        public StornoTaskEntity Item { get; private set; }

        public StornoTaskDetailDetailViewModel DetailViewModel { get; private set; }
        public StornoTaskDetailInfoViewModel InfoViewModel { get; private set; }

        public override async void Refresh(bool isNew)
        {
            IsLoading = true;
            try
            {
                var item = EntityCache<StornoTaskEntity>.Instance.GetEntity(id);

                // if approving persons are needed, then get their list
                if (item.ApproveNeeded && item.ApprovingPersonList.Count == 0)
                {
                    await service.CheckAccessibility();
                    foreach (var element in await service.GetApprovingPersonList(item.TaskId, true))
                        item.AddApprovingPerson(new Person(element));
                }

                // Item is published only after the approving persons are added, so bindings see
                // the complete entity.
                Item = item;
                DetailViewModel.Item = item;
                InfoViewModel.Item = item;
                RaisePropertyChanged(() => Item);
            }
            catch (Exception ex)
            {
                // The failure counts as a creation error only when Refresh was called with isNew.
                ErrorWhileCreating = isNew;
                Error = ex.InnerException?.Message ?? ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void StopMaintenance(Action successfullyStopped)
        {
            if (Item.HasCoaction)
            {
                Error = "Činnost nelze stornovat z důvodu započaté spolupráce s osobami: " + Item.Coaction + ".";
                return;
            }

            // The async lambda lets StopMaintenance return at once; IsBusy is set before it starts
            // and cleared in finally on success or failure.
            Action run = async () =>
                {
                    try
                    {
                        await service.CheckAccessibility();

                        await service.StornoMaintenance(id);

                        // Runs only after the storno call has completed without an exception.
                        successfullyStopped();
                    }
                    catch (Exception ex)
                    {
                        Error = ex.InnerException?.Message ?? ex.Message;
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                };
            IsBusy = true;

            run();
        }
    }
}
