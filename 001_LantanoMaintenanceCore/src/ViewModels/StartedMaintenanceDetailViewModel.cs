/*
 * Loads the detail of one started maintenance from the web service, using the id received in Init.
 * The result is exposed as a new StartedMaintenanceDetailEntity, which is shared with a detail
 * child and an info child view model. Refresh checks accessibility, fetches the data, wraps the
 * result in a rows XML element, serializes that element and builds the entity from the string.
 * Each refresh rebuilds the entity from the network.
 */
using System;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StartedMaintenanceDetailViewModel : BaseViewModel
    {
        private IMmsWebService service;
        private string id;

        public StartedMaintenanceDetailViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();

            DetailViewModel = new StartedMaintenanceDetailDetailViewModel();
            InfoViewModel = new StartedMaintenanceDetailInfoViewModel();
        }

        /// <summary>
        /// The id arrives through navigation, for example from the list's ShowViewModelEx call with
        /// new { id = i }. It must be set before Refresh runs.
        /// </summary>
        public void Init(string id)
        {
            this.id = id;
        }

        public StartedMaintenanceDetailEntity Item
        {
            get;
            private set;
        }

        public StartedMaintenanceDetailDetailViewModel DetailViewModel
        {
            get;
            private set;
        }

        public StartedMaintenanceDetailInfoViewModel InfoViewModel
        {
            get;
            private set;
        }

        public override void Refresh(bool isNew)
        {
            // A fire-and-forget async lambda: Refresh returns at the first await, and exceptions
            // are caught inside because none can reach the caller.
            Action task = async () =>
                {
                    try
                    {
                        await service.CheckAccessibility();

                        // The returned content becomes the children of a single rows root, so the
                        // entity constructor receives one XML document string.
                        string xml = new System.Xml.Linq.XElement("rows", await service.GetStartedMaintenanceDetail(id)).ToString();

                        // A new entity is built on every refresh, so the children receive a
                        // different object each time.
                        Item = new StartedMaintenanceDetailEntity(id, xml);

                        DetailViewModel.Item = Item;
                        InfoViewModel.Item = Item;

                        RaisePropertyChanged(() => Item);
                    }
                    catch (Exception e)
                    {
                        // This is true only when the failed load was a first one.
                        ErrorWhileCreating = isNew;
                        Error = e.Message;
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                };

            // Set before task() because the lambda's finally clears it once loading ends, whether
            // the load succeeded or failed.
            IsLoading = true;
            task();
        }
    }

    public class StartedMaintenanceDetailDetailViewModel : MvxViewModel
    {
        private StartedMaintenanceDetailEntity item;

        public StartedMaintenanceDetailEntity Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
                RaisePropertyChanged(() => Item);
            }
        }
    }

    public class StartedMaintenanceDetailInfoViewModel : MvxViewModel
    {
        private StartedMaintenanceDetailEntity item;

        public StartedMaintenanceDetailEntity Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
                RaisePropertyChanged(() => Item);
            }
        }
    }
}
