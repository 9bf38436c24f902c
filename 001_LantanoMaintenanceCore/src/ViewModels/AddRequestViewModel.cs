/*
 * Backs a maintenance-request form. On first creation it loads priorities, and pickers read and
 * write the task, work type, priority, note and defined part by name. Choosing a task clears the
 * work type, then fetches that task's extra info and work types, selecting the one flagged as
 * default. Loads run in async void local functions whose exceptions land in Error while IsBusy or
 * IsLoading is set. Submitting sends Task, Priority and WorkType to the service, then resets the
 * form with priority "1" selected again.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class AddRequestViewModel : BaseViewModel, IValuePickerSource, IListValuePickerSource
	{
		public AddRequestViewModel()
		{
			service = MvvmCross.Platform.Mvx.Resolve<Services.IMmsWebService>();
		}

		/// <summary>
		/// Only a new view model loads; Load runs without being awaited, so Refresh returns before
		/// the priorities arrive.
		/// </summary>
		public override void Refresh(bool isNew)
		{
			if (!isNew)
				return;
			IsLoading = true;
			async void Load()
			{
				try
				{
					await service.CheckAccessibility();

					var priorities = await service.GetPriorityList();
					foreach (var item in priorities)
					{
						var priority = new Entities.Item(item);
						priorityList.Add(priority);

						// The priority with ID "1" becomes the default; if none matches, Priority
						// stays null.
						if (priority.ID == "1")
							Priority = priority;
					}
					RaisePropertyChanged(() => Priority);
				}
				catch (System.Exception e)
				{
					// This only runs when isNew is true, so it sets ErrorWhileCreating and keeps
					// IsError true even if Error is later cleared.
					ErrorWhileCreating = isNew;
					Error = e.Message;
				}
				finally { IsLoading = false; }
			}
			Load();
		}

		Services.IMmsWebService service;

		public Entities.TaskItem Task { get; private set; }
		public Entities.Item Priority { get; private set; }
		public Entities.Item WorkType { get; private set; }
		public string Note { get; private set; }
		public Entities.DefinedPartEntity DefinedPart { get; private set; }

		public bool IsReady => Task != null && WorkType != null;

		public bool IsTask => Task != null;
		public bool IsUndefStockTask { get; private set; }

		public void RequestMaintenance(System.Action successed)
		{
			async void Create()
			{
				try
				{
					await service.CheckAccessibility();

					// Each call sends a fresh GUID; with no DefinedPart, both its ID and its
					// quantity go as null.
					await service.RequestMaintenance(System.Guid.NewGuid().ToString(), Task.ID, Priority.ID, WorkType.ID, null, Note, DefinedPart?.ID, DefinedPart?.Quantity.ToString(), null, false, null);

					Task = null;
					// Single throws if the list does not hold exactly one priority with ID "1",
					// which sends control to catch and skips successed.
					Priority = priorityList.Single(i => i.ID == "1");
					WorkType = null;
					Note = null;
					DefinedPart = null;
					IsUndefStockTask = false;

					RaisePropertyChanged(() => Task);
					RaisePropertyChanged(() => DefinedPart);
					RaisePropertyChanged(() => WorkType);
					RaisePropertyChanged(() => Priority);
					RaisePropertyChanged(() => Note);
					RaisePropertyChanged(() => IsReady);
					RaisePropertyChanged(() => IsTask);
					RaisePropertyChanged(() => IsUndefStockTask);

					// Runs only after the request and the reset succeed; on failure Error is set
					// instead.
					successed();
				}
				catch (System.Exception e) { Error = e.Message; }
				finally { IsBusy = false; }
			}
			// Set before Create starts; its finally block clears it whether the request succeeds
			// or fails.
			IsBusy = true;
			Create();
		}

		public object GetValue(string valueName)
		{
			// Names match case-insensitively; any other name returns null.
			if (string.Compare(valueName, "Note", System.StringComparison.OrdinalIgnoreCase) == 0)
				return Note;
			if (string.Compare(valueName, "CatQty", System.StringComparison.OrdinalIgnoreCase) == 0)
				return DefinedPart.Quantity;
			else return null;
		}

		/// <summary>
		/// Does nothing, and done is never invoked.
		/// </summary>
		public void SetValueByCode(string valueName, string code, System.Action<ValuePickerResult> done) { }

		/// <summary>
		/// Casts for Note, Priority, WorkType and Task throw on a wrong type, while DefinedPart
		/// uses as and becomes null; unknown names are ignored yet report success.
		/// </summary>
		public ValuePickerResult SetValue(string valueName, object value)
		{
			if (string.Compare(valueName, "Note", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				Note = (string)value;
				RaisePropertyChanged(() => Note);
			}
			else if (string.Compare(valueName, "Priority", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				Priority = (Entities.Item)value;
				RaisePropertyChanged(() => Priority);
			}
			else if (string.Compare(valueName, "DefinedPart", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				DefinedPart = value as Entities.DefinedPartEntity;
				RaisePropertyChanged(() => DefinedPart);
			}
			else if (string.Compare(valueName, "CatQty", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				// Example: "5" sets quantity 5, while "-1" or "abc" returns a failure and leaves
				// the part unchanged.
				if (!int.TryParse((string)value, out var quantity) || quantity < 0)
					return new ValuePickerResult(false, "neplatná číselná hodnota");
				DefinedPart.Quantity = quantity;
				RaisePropertyChanged(() => DefinedPart);
			}
			else if (string.Compare(valueName, "WorkType", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				WorkType = (Entities.Item)value;
				RaisePropertyChanged(() => WorkType);
			}
			else if (string.Compare(valueName, "Task", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				Task = (Entities.TaskItem)value;
				// Clearing before the load keeps the previous task's work types from staying
				// selectable, and IsReady stays false until a default arrives.
				WorkType = null;
				workTypeList.Clear();
				IsBusy = true;
				async void Load()
				{
					try
					{
						await service.CheckAccessibility();

						var extInfo = await service.GetTaskExtInfo(Task.ID);
						IsUndefStockTask = extInfo.AttributeAsBool("IsStockImpact") && extInfo.AttributeAsBool("IsUndefPart");

						var types = await service.GetWorkTypeList(Task.ID);
						foreach (var type in types)
						{
							var workType = new Entities.Item(type);
							workTypeList.Add(workType);

							// The first item flagged Def wins; if none is flagged, WorkType stays
							// null.
							if (WorkType == null && type.AttributeAsBool("Def"))
								WorkType = workType;
						}

						RaisePropertyChanged(() => Task);
						RaisePropertyChanged(() => WorkType);
						RaisePropertyChanged(() => IsReady);
						RaisePropertyChanged(() => IsTask);
						RaisePropertyChanged(() => IsUndefStockTask);
					}
					catch (System.Exception e) { Error = e.Message; }
					finally { IsBusy = false; }
				}
				Load();
			}
			// The Task branch reaches this before its load finishes.
			return new ValuePickerResult(true, "");
		}

		/// <summary>
		/// GetItemsSource returns these instances themselves, so pickers see later additions.
		/// </summary>
		List<Entities.Item> priorityList = new List<Entities.Item>();
		List<Entities.Item> workTypeList = new List<Entities.Item>();

		public System.Collections.IList GetItemsSource(string valueName)
		{
			if (string.Compare(valueName, "Priority", System.StringComparison.OrdinalIgnoreCase) == 0)
				return priorityList;
			if (string.Compare(valueName, "WorkType", System.StringComparison.OrdinalIgnoreCase) == 0)
				return workTypeList;
			return null;
		}

		public string GetDisplayMemberPath(string valueName)
		{
			if (string.Compare(valueName, "Priority", System.StringComparison.OrdinalIgnoreCase) == 0)
				return "Name";
			if (string.Compare(valueName, "WorkType", System.StringComparison.OrdinalIgnoreCase) == 0)
				return "Name";
			return string.Empty;
		}
	}
}
