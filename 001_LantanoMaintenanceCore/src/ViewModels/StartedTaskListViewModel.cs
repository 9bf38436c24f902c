/*
 * Fills an observable list of started maintenance tasks from the service. Each entity receives a
 * callback that opens StartedTaskDetailViewModel with that task's id.
 */
using System;
using System.Collections.ObjectModel;
using Lantano.Maintenance.Core.Entities;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class StartedTaskListViewModel : BaseViewModel
    {
        public ObservableCollection<StartedTaskEntity> ListItems { get; } = new ObservableCollection<StartedTaskEntity>();

        public override void Refresh(bool isNew)
        {
            Action refreshStartedTaskList = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    // Captured by each entity, so opening a detail view passes the id as an
                    // anonymous navigation parameter.
                    Action<string> goDetailCommand = i => ShowViewModelEx<StartedTaskDetailViewModel>(new { id = i });

                    var list = await Service.GetStartedMaintenanceList();
                    foreach (XElement x in list)
                        ListItems.Add(new StartedTaskEntity(x, goDetailCommand));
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
            IsLoading = true;
            // Cleared synchronously before the load starts, so each refresh replaces the list
            // rather than appending to it, and the list stays empty if the load fails.
            ListItems.Clear();
            refreshStartedTaskList();
        }
    }
}
