using System;
using System.Collections.ObjectModel;
using MvvmCross.Platform.Core;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class DowntimeListViewModel : BaseViewModel
	{
		public override void Refresh(bool isNew)
		{
			// Each load takes a number; a load overtaken by a newer one stops after its await, so
			// only the newest fills the list.
			int load = ++loadCount;
			Action action = async () =>
			{				
				try
				{
					await Service.CheckAccessibility();
					var result = await Service.GetDowntimeList();
					if (load != loadCount) return;
					// Each entry gets this delegate to open its detail page by id.
					Action<string> show = i => ShowViewModelEx<DowntimeDetailViewModel>(new { id = i });
					foreach (var item in result)
					{
						ListItems.Add(new DowntimeEntity(item, show));
					}
				}
				catch (Exception e)
				{
					HandleException(e, isNew);
				}
				finally
				{
					if (load == loadCount) IsLoading = false;
				}
			};

			IsLoading = true;
			// Cleared synchronously before loading so a refresh rebuilds rather than appends;
			// reloads whatever isNew is.
			ListItems.Clear();
			action();
		}

		public void ShowAddDowntimeView()
		{
			ShowViewModelEx<DowntimeNewViewModel>();
		}

		public ObservableCollection<DowntimeEntity> ListItems { get; } = new ObservableCollection<DowntimeEntity>();

		int loadCount;
	}
}
