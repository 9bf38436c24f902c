/*
 * Loads one downtime record by the id given to Init, lets the user edit it, and saves it back.
 * Refresh fetches the record, fills its reason and classify-by choices, then publishes the item;
 * SaveDowntime sends the edited fields with the current user name.
 */
using System;
using MvvmCross.Platform.Core;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class DowntimeDetailViewModel : BaseViewModel
	{
		private string id;

		public void Init(string id)
		{
			this.id = id;
		}

		public override void Refresh(bool isNew)
		{
			Action action = async () =>
			{
				try
				{
					await Service.CheckAccessibility();
					var element = await Service.GetDowntimeDetail(id);
					Item = new DowntimeDetailEntity(id, element);
					// A "Changed" notice from the entity makes the view re-check IsSaveEnabled.
					Item.PropertyChanged += (s, a) =>
					{
						if (a.PropertyName == "Changed")
						{
							RaisePropertyChanged(() => IsSaveEnabled);
						}
					};

					foreach (var row in await Service.GetDowntimeReasonList())
					{
						var reason = new Item(row);
						Item.AddReason(reason);
					}

					foreach (var row in await Service.GetClassifyByList())
					{
						var classifyBy = new Item(row);
						Item.AddClassifyBy(classifyBy);
					}

					// Raised only after both choice lists are added, so the view binds to a
					// complete item.
					RaisePropertyChanged(() => Item);
				}
				catch (Exception e)
				{
					HandleException(e, isNew);
				}
				finally
				{
					IsLoading = false;
				}
			};

			// A refresh that is not new does nothing, keeping the loaded item and unsaved edits.
			if (isNew)
			{
				IsLoading = true;
				action();
			}
		}

		public DowntimeDetailEntity Item { get; private set; }

		public bool IsSaveEnabled
		{
			get
			{
				var item = Item;
				// Subnode, reason, classify-by and note are optional for saving.
				return item != null && item.FromTime != null && item.TillTime != null && item.NodeId != null;
			}
		}

		public void SaveDowntime(Action successed)
		{
			Action action = async () =>
			{
				try
				{
					await Service.CheckAccessibility();
					await Service.ChangeDowntime(id, Item.FromTime, Item.TillTime, Item.NodeId, Item.SubnodeId,
						Item.Reason?.ID, Item.ClassifyBy?.ID, Item.Note, Settings.UserName);

					// Runs only if ChangeDowntime did not throw.
					successed();
				}
				catch (Exception e)
				{
					HandleException(e, false);
				}
				finally
				{
					IsBusy = false;
				}
			};

			IsBusy = true;
			action();
		}
	}
}
