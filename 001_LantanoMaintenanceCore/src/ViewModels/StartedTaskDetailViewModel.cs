/*
 * Loads a started maintenance task for its detail screen: Refresh fetches the task by the id from
 * Init, builds a StartedTaskDetailEntity, merges the task's document list with the document held
 * in WorkInfo, then hands the entity to the detail and document child view models. Unlike the
 * request detail screen, every Refresh reloads, whether or not the display is new.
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

    public class StartedTaskDetailViewModel : BaseViewModel
    {
        private string id;

        public StartedTaskDetailViewModel()
        {
            this.DetailViewModel = new StartedTaskDetailDetailViewModel();
            this.DmsViewModel = new StartedTaskDetailDmsViewModel();
        }

        public void Init(string id)
        {
            this.id = id;
        }

        public override void Refresh(bool isNew)
        {
            // Runs as an async Action, so Refresh returns at the first await; IsLoading is set
            // before start and cleared in finally whatever the outcome.
            Action load = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();
                    XElement xml = await this.Service.GetStartedMaintenanceDetail(this.id);
                    // Each refresh replaces the entity, so state held on the previous one is
                    // dropped.
                    this.Item = new StartedTaskDetailEntity(this.id, xml);
                    {
                        var dmsList = await this.Service.GetDMSList(this.id);
                        var workingDms = WorkInfo.Instance.ParentId == this.id ? WorkInfo.Instance.Item : null;
                        // The WorkInfo document tied to this task replaces the server entry with
                        // the same Id, or is appended when the server does not list it.
                        foreach (var element in dmsList)
                        {
                            var dms = new DmsEntity(element);
                            if (dms.Id == workingDms?.Id)
                                dms = workingDms;
                            Item.DmsList.Add(dms);
                        }
                        if (workingDms != null && !Item.DmsList.Any(e => e.Id == workingDms.Id))
                        {
                            Item.DmsList.Add(workingDms);
                        }
                    }
                    // Children receive the entity itself rather than a reference to this view
                    // model; the detail child raises its Item change on assignment.
                    this.DetailViewModel.Item = this.Item;
                    this.DmsViewModel.Item = this.Item;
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
            this.IsLoading = true;
            load();
        }

        public StartedTaskDetailEntity Item { get; private set; }

        public StartedTaskDetailDetailViewModel DetailViewModel { get; private set; }

        public StartedTaskDetailDmsViewModel DmsViewModel { get; private set; }
    }

    /// <summary>
    /// Holds the entity set by the parent and notifies bindings each time it is replaced.
    /// </summary>
    public class StartedTaskDetailDetailViewModel : MvxViewModel
    {
        private StartedTaskDetailEntity item;

        public StartedTaskDetailEntity Item
        {
            get => this.item;
            set
            {
                this.item = value;
                this.RaisePropertyChanged(() => this.Item);
            }
        }
    }
}
