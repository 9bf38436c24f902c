/*
 * Builds the start screen's dashboard. It holds one InfoItem per work area, each with a count, an
 * enabled flag and a command that opens that area's list view. Refresh runs an async load that
 * checks accessibility, loads the config and fetches the start info. It then rebuilds every item
 * and announces the changes. IsLoading is raised before the load starts and cleared once it ends,
 * whether the load succeeded or failed.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class MainViewModel : BaseViewModel
	{
		public class InfoItem
		{
			/// <summary>
			/// canExecute is captured once, so Enabled and the command's CanExecute stay fixed for
			/// the life of the item. To change either one, a new InfoItem has to be built, which is
			/// what Refresh does.
			/// </summary>
			public InfoItem(int count, Action command, bool canExecute)
			{
				Count = count;
				Enabled = canExecute;
				ShowCommand = new MvxCommand(command, () => canExecute);
			}

			public int Count { get; private set; }
			public bool Enabled { get; private set; }
			public ICommand ShowCommand { get; private set; }
		}

		public override void Refresh(bool isNew)
		{
			// This async lambda is held as an Action, so it runs as async void and Refresh returns
			// at the first await. Exceptions are caught inside because nothing awaits the lambda.
			Action load = (async () =>
			{
				try
				{
					// These three calls run in order. If any of them fails, the remaining steps
					// are skipped, the previous items stay in place, and the error goes to
					// HandleException.
					await Service.CheckAccessibility();
					await Service.LoadConfig();

					var info = new StartInfoEntity(await Service.GetStartInfo());

					int count = info.RequestCount;
					Action showMethod = () => { ShowViewModelEx<RequestListViewModel>(null); };
					RequestItem = new InfoItem(count, showMethod, Settings.AllowTranRequest);

					count = info.OrderCount;
					showMethod = () => { ShowViewModelEx<StartTaskListViewModel>(null); };
					StartItem = new InfoItem(count, showMethod, Settings.AllowTranStart);

					count = info.ReportCount;
					showMethod = () => { ShowViewModelEx<FinishTaskListViewModel>(null); };
					// Enabled only when there is at least one report. For example, a ReportCount
					// of 0 gives a disabled item with no setting involved.
					FinishItem = new InfoItem(count, showMethod, info.ReportCount > 0);

					count = info.StartedCount;
					showMethod = () => { ShowViewModelEx<StartedTaskListViewModel>(null); };
					StartedItem = new InfoItem(count, showMethod, info.StartedCount > 0 && Settings.AllowStartedTran);

					count = info.CriticalCount;
					showMethod = () => { ShowViewModelEx<CriticalListViewModel>(null); };
					CriticalItem = new InfoItem(count, showMethod, true);

					count = info.DowntimeCount;
					showMethod = () => { ShowViewModelEx<DowntimeListViewModel>(null); };
					DowntimeItem = new InfoItem(count, showMethod, true);

					// Stock and History have no count in the start info, so both show 0.
					count = 0;
					showMethod = () => { ShowViewModelEx<StockListViewModel>(null); };
					StockItem = new InfoItem(count, showMethod, true);

					count = 0;
					showMethod = () => { ShowViewModelEx<HistoryListViewModel>(null); };
					HistoryItem = new InfoItem(count, showMethod, Settings.AllowHistory);

					IsProduction = info.IsProduction;

					// The item setters raise no notification themselves. Bindings see the new
					// items only through these explicit raises, which come after all items are
					// built.
					RaisePropertyChanged("RequestItem");
					RaisePropertyChanged("StartItem");
					RaisePropertyChanged("FinishItem");
					RaisePropertyChanged("StartedItem");
					RaisePropertyChanged("CriticalItem");
					RaisePropertyChanged("DowntimeItem");
					RaisePropertyChanged("StockItem");
					RaisePropertyChanged("HistoryItem");
					RaisePropertyChanged("IsProduction");
				}
				catch (Exception e)
				{
					HandleException(e, isNew);
				}
				finally
				{
					IsLoading = false;
				}
			});
			IsLoading = true;
			load();
		}

		public InfoItem RequestItem { get; private set; }
		public InfoItem StartItem { get; private set; }
		public InfoItem FinishItem { get; private set; }
		public InfoItem StartedItem { get; private set; }
		public InfoItem CriticalItem { get; private set; }
		public InfoItem DowntimeItem { get; private set; }
		public InfoItem StockItem { get; private set; }
		public InfoItem HistoryItem { get; private set; }
		public bool IsProduction { get; private set; }

		public void ShowStartNewTaskView()
		{
			ShowViewModelEx<StartNewTaskViewModel>();
		}

		public void ShowRequestNewTaskView()
		{
			ShowViewModelEx<RequestNewTaskViewModel>();
		}

		public void ShowSettings()
		{
			ShowViewModel<SettingsViewModel>();
		}
	}
}
