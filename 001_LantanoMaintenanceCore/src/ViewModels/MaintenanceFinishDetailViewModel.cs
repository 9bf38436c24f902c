/*
 * Shows one completed maintenance record taken from EntityCache by the id given to Init, and
 * splits it across three child view models for the detail, related and info sections. Refresh
 * reads the cached entity. When the entity needs approval but holds no approving persons, Refresh
 * first checks service accessibility and then loads the approvers from the web service into the
 * entity's own list. The same entity instance is then given to Item and to each child, so all four
 * share one object. Init must run before Refresh, because Refresh looks the entity up by the
 * stored id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class MaintenanceFinishDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from the MvvmCross IoC container once, at construction.
        /// </summary>
        private IMmsWebService service;
        private string id;

        public MaintenanceFinishDetailViewModel()
        {
            service = Mvx.Resolve<IMmsWebService>();

            // The children are created once and reused; Refresh only replaces their Item.
            DetailViewModel = new MaintenanceFinishDetailDetailViewModel();
            RelatedViewModel = new MaintenanceFinishDetailRelatedViewModel();
            InfoViewModel = new MaintenanceFinishDetailInfoViewModel();
        }

        /// <summary>
        /// MvvmCross passes the navigation parameter named id to this method; Refresh later uses it
        /// as the cache key.
        /// </summary>
        public void Init(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// The private auto-setter raises no notification, so Refresh raises PropertyChanged for
        /// Item itself after assigning it.
        /// </summary>
        public MaintenanceFinishEntity Item
        {
            get;
            private set;
        }

        public MaintenanceFinishDetailDetailViewModel DetailViewModel
        {
            get;
            private set;
        }

        public MaintenanceFinishDetailRelatedViewModel RelatedViewModel
        {
            get;
            private set;
        }

        public MaintenanceFinishDetailInfoViewModel InfoViewModel
        {
            get;
            private set;
        }

        public override void Refresh(bool isNew)
        {
            // The async lambda runs fire-and-forget through Action, so Refresh returns at the
            // first await. Failures cannot reach the caller, so they are stored in Error instead.
            Action task = async () =>
                {
                    try
                    {
                        MaintenanceFinishEntity maintenanceFinishEntity = EntityCache<MaintenanceFinishEntity>.Instance.GetEntity(id);
        
                        if (maintenanceFinishEntity.ApproveNeeded)
                        {
                            // Approvers are stored on the cached entity, so after a fetch that
                            // adds any, later refreshes skip the network. A fetch that returns no
                            // entries leaves the count at zero, and the next refresh fetches
                            // again.
                            if (maintenanceFinishEntity.ApprovingPersonList.Count == 0)
                            {

                                await service.CheckAccessibility();

                                IEnumerable<XElement> entries = await service.GetApprovingPersonList(maintenanceFinishEntity.TaskId, false);

                                foreach (var item in entries)
                                {
                                    // Each XElement entry becomes one Person.
                                    Person person = new Person(item);
                                    maintenanceFinishEntity.ApprovingPersonList.Add(person);
                                }
                            }
                        }

                        Item = maintenanceFinishEntity;
        
                        // Each child gets the same instance, and each child's setter raises its
                        // own change notification.
                        DetailViewModel.Item = maintenanceFinishEntity;
                        RelatedViewModel.Item = maintenanceFinishEntity;
                        InfoViewModel.Item = maintenanceFinishEntity;
        
                        RaisePropertyChanged(() => Item);
        
                        maintenanceFinishEntity = null;
                    }
                    catch (Exception e)
                    {
                        // ErrorWhileCreating takes the value of isNew, so it is true only when a
                        // first load fails.
                        ErrorWhileCreating = isNew;
                        Error = e.Message;
                    }
                    finally
                    {
                        // This runs on success and on failure, ending the loading state set before
                        // the task started.
                        IsLoading = false;
                    }
                };
            
            // This must be set before task(). When no approval fetch is needed, the lambda
            // finishes without awaiting, so its finally runs before task() returns; setting
            // IsLoading after that call would leave it stuck at true.
            IsLoading = true;
            task();
        }
    }

    /// <summary>
    /// Holds the entity for the detail section. Its setter raises an Item change on every
    /// assignment, even when the same object is assigned again.
    /// </summary>
    public class MaintenanceFinishDetailDetailViewModel : MvxViewModel
    {
        private MaintenanceFinishEntity item;

        public MaintenanceFinishEntity Item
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

    public class MaintenanceFinishDetailRelatedViewModel : MvxViewModel
    {
        private MaintenanceFinishEntity item;

        public MaintenanceFinishEntity Item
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

    public class MaintenanceFinishDetailInfoViewModel : MvxViewModel
    {
        private MaintenanceFinishEntity item;

        public MaintenanceFinishEntity Item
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
