/*
 * Lists the tasks that can be started, split into orders and coactions and filtered by text, and
 * lets the user select several to start together. AsyncLoad fetches the coaction list and then the
 * order list, and wraps each row in a StartTaskEntity that receives this view model.
 * CanSelectEntity decides whether an entity may join the current selection: it must not repeat a
 * TaskID, must share the attendance place, must share an approving person and must share the
 * CCPart. StartMaintenance has the service check every selected item before starting any of them.
 * GetValue and SetValue supply prompt texts and verify scanned codes for the approving person and
 * the attendance place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class StartTaskListViewModel : BaseViewModel, IValuePickerSource
	{
		public ObservableCollection<StartTaskEntity> OrderItems { get; } = new ObservableCollection<StartTaskEntity>();
		public ObservableCollection<StartTaskEntity> CoactionItems { get; } = new ObservableCollection<StartTaskEntity>();

		public StartTaskListViewModel()
		{
			// Suggestions are kept in settings as one tab-separated string. Empty entries are
			// dropped, so an empty setting gives an empty list.
			suggestions = Settings.StartTaskSuggestions.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			AsyncLoad = async initializing =>
			{
				// Each load takes a number; a load overtaken by a newer one stops after its await,
				// so only the newest fills the lists.
				int load = ++loadCount;
				IsLoading = true;
				try
				{
					await Service.CheckAccessibility();
					if (load != loadCount) return;

					// The lists are emptied before the fetches, so they stay empty while the
					// service calls run.
					OrderItems.Clear();
					CoactionItems.Clear();

					// Opens the detail view with the row's id and a flag saying whether it was
					// opened from the coaction list.
					Action<string, bool> showMethod = (i, b) =>
					{
						ShowViewModelEx<StartTaskDetailViewModel>(new { id = i, asCoaction = b });
					};


					XElement root = await Service.GetCoactionList(FilterByText);
					if (load != loadCount) return;
					foreach (XElement xrow in root.Elements("row"))
					{
						var task = new StartTaskEntity(xrow, true, showMethod, this)
						{
							ShowSelection = ShowSelection,
						};
						// When the last selection is cleared, ApprovedBy and AttendConfirmed are
						// reset. A later selection must then be approved and confirmed again.
						task.PropertyChanged += (s, e) =>
							{
								if (e.PropertyName == "IsSelected")
								{
									if (StartSelectionList.Count == 0)
									{
										ApprovedBy = null;
										AttendConfirmed = false;
									}
									RaisePropertyChanged("IsStartSelectionAllowed");
								}
							};
						CoactionItems.Add(task);
					}

					// TotalCount comes from the server response and is not the number of rows
					// added. The count texts use it.
					coactionCount = root.AttributeAsInt("TotalCount");

					root = await Service.GetOrderList(FilterByText);
					if (load != loadCount) return;
					foreach (XElement xrow in root.Elements("row"))
					{
						var task = new StartTaskEntity(xrow, false, showMethod, this)
						{
							ShowSelection = ShowSelection,
						};
						task.PropertyChanged += (s, e) =>
							{
								if (e.PropertyName == "IsSelected")
								{
									if (StartSelectionList.Count == 0)
									{
										ApprovedBy = null;
										AttendConfirmed = false;
									}
									RaisePropertyChanged("IsStartSelectionAllowed");
								}
							};
						OrderItems.Add(task);
					}

					orderCount = root.AttributeAsInt("TotalCount");


					RaisePropertyChanged("OrderCountText");
					RaisePropertyChanged("OrderItems");
					RaisePropertyChanged("CoactionCountText");
					RaisePropertyChanged("CoactionItems");
					RaisePropertyChanged("ShowSelection");
					RaisePropertyChanged("StartCaption");
				}
				catch (Exception e)
				{
					HandleException(e, initializing);
				}
				finally
				{
					// Only the newest load clears IsLoading. An older load finishing late would
					// otherwise hide the indicator while the newer one is still running.
					if (load == loadCount) IsLoading = false;
				}
			};
		}

		private readonly Action<bool> AsyncLoad;
		private int loadCount;

		public override void Refresh(bool isNew)
		{
			AsyncLoad(isNew);
		}

		private int orderCount, coactionCount;
		private readonly List<string> suggestions;

		internal List<StartTaskEntity> StartSelectionList
		{
			get
			{
				var result = OrderItems.Where(i => i.IsSelected).ToList();
				result.AddRange(CoactionItems.Where(i => i.IsSelected));
				return result;
			}
		}

		/// <summary>
		/// Gives the persons allowed to approve every selected task that needs approval. For
		/// example, task A with {P1,P2} and task B with {P2,P3} give {P2}.
		/// </summary>
		public List<Person> ApprovingPersonList
		{
			get
			{
				var result = new List<Person>();
				foreach (StartTaskEntity entity in StartSelectionList.Where(i => i.ApproveNeeded).ToList())
				{
					if (result.Count == 0)
						result.AddRange(entity.ApprovingPersonList);
					else
						result = result.Intersect(entity.ApprovingPersonList, Person.Comparer).ToList();
				}
				return result;
			}
		}

		public Person ApprovedBy { get; private set; }
		public bool AttendConfirmed { get; set; }

		/// <summary>
		/// Taken from the first selected item that has a place. CanSelectEntity keeps all selected
		/// places equal.
		/// </summary>
		public Item AttendPlace
		{
			get
			{
				StartTaskEntity entity = StartSelectionList.FirstOrDefault(i => !string.IsNullOrEmpty(i.AttPlaceID));

				return entity == null ? null : new Item(entity.AttPlaceID, entity.AttPlaceName);
			}
		}

		/// <summary>
		/// Counts of 50 or more show the localized First50 text. For example, 49 shows "49" and 50
		/// shows First50.
		/// </summary>
		public string OrderCountText => orderCount < 50 ? orderCount.ToString() : CoreUtils.LocalizedStrings.First50;
		public string CoactionCountText => coactionCount < 50 ? coactionCount.ToString() : CoreUtils.LocalizedStrings.First50;

		public bool ShowSelection { get; private set; }
		public string StartCaption => ShowSelection ? CoreUtils.LocalizedStrings.StartSelectedTasks : CoreUtils.LocalizedStrings.StartOtherTasks;

		public bool IsStartSelectionAllowed => OrderItems.Count(i => i.IsSelected) > 0 || CoactionItems.Count(i => i.IsSelected) > 0;

		public Func<string, Task> ShowMsg { get; set; }

		/// <summary>
		/// Setting a different value reloads the lists at once. Setting the same value again does
		/// nothing.
		/// </summary>
		public string FilterByText
		{
			get
			{
				return filterByText;
			}
			set
			{
				if (filterByText != value)
				{
					filterByText = value;
					AsyncLoad(false);
				}
			}
		}

		private string filterByText;

		/// <summary>
		/// Moves the text to the front, removing any earlier copy. Only the first 25 entries are
		/// saved to settings, while the in-memory list keeps them all.
		/// </summary>
		public void AddSuggestion(string text)
		{
			if (string.IsNullOrEmpty(text))
				return;

			suggestions.Remove(text);
			suggestions.Insert(0, text);

			Settings.StartTaskSuggestions = string.Join("\t", suggestions.Take(25)); //how many elements should be shown in suggestion list
		}

		/// <summary>
		/// Outside selection mode this opens the new-task view instead of starting anything.
		/// </summary>
		public void StartMaintenance(Action successed, Action<string> showInfoMsg)
		{
			if (!ShowSelection)
			{
				ShowViewModelEx<StartNewTaskViewModel>();
				return;
			}

			// Every check runs before any start, so one refused item stops the batch before any
			// start call. An exception thrown in the start loops leaves the items started so far
			// as they are.
			Action start = (async () =>
			{
				try
				{
					await Service.CheckAccessibility();

					//By order
					foreach (StartTaskEntity entity in OrderItems.Where(i => i.IsSelected))
					{
						CanStartTaskResult res = await Service.CanStartMaintenance(entity.ID);
						if (!res.Success)
						{
							showInfoMsg(res.Message);
							return;
						}
					}

					// By CIR, coaction only
					foreach (StartTaskEntity entity in CoactionItems.Where(i => i.IsSelected))
					{
						// Coactions are checked by TaskID but started by ID.
						CanStartTaskResult res = await Service.CanStartMaintenanceByCir(entity.TaskID);
						if (!res.Success)
						{
							showInfoMsg(res.Message);
							return;
						}
					}

					foreach (StartTaskEntity entity in OrderItems.Where(i => i.IsSelected))
						await Service.StartMaintenance(entity.ID, ApprovedBy?.ID, null);
					foreach (StartTaskEntity entity in CoactionItems.Where(i => i.IsSelected))
						await Service.StartCoaction(entity.ID, ApprovedBy?.ID);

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
			});
			IsBusy = true;
			start();
		}

		/// <summary>
		/// Reads the selection before the entity joins it. Returns false and shows a message for
		/// the first rule that fails, and true when all rules pass.
		/// </summary>
		internal async Task<bool> CanSelectEntity(StartTaskEntity entity)
		{
			var selection = OrderItems.Where(i => i.IsSelected).ToList();
			selection.AddRange(CoactionItems.Where(i => i.IsSelected));

			// Rejects an entity whose TaskID is already in the selection.
			if (selection.Count(i => i.TaskID == entity.TaskID) > 0)
			{
				await ShowMsg(CoreUtils.LocalizedStrings.TaskAlreadyStarted);
				return false;
			}

			if (!string.IsNullOrEmpty(entity.AttPlaceID))
			{
				// Compares against the first selected item that has a place. Entities without a
				// place skip this check.
				string attID = selection.Where(i => !string.IsNullOrEmpty(i.AttPlaceID)).Select(i => i.AttPlaceID).FirstOrDefault();
				if ((attID != null) && (entity.AttPlaceID != attID))
				{
					await ShowMsg(CoreUtils.LocalizedStrings.DifferentLocation);
					return false;
				}
			}

			if (entity.ApproveNeeded)
			{
				// The approving persons are fetched once and cached on the entity. An empty list
				// triggers the fetch.
				if (entity.ApprovingPersonList.Count == 0)
				{
					IsBusy = true;
					try
					{
						await Service.CheckAccessibility();

						foreach (XElement xrow in await Service.GetApprovingPersonList(entity.TaskID, true))
						{
							var person = new Person(xrow);
							entity.ApprovingPersonList.Add(person);
						}
					}
					catch (Exception e)
					{
						CoreUtils.HandleException(e, async s => await ShowMsg(s));
						return false;
					}
					finally
					{
						IsBusy = false;
					}
				}

				// Applies only when the current selection already has approvers. If they share no
				// one with the entity, the entity is rejected.
				if ((ApprovingPersonList.Count > 0) && (ApprovingPersonList.Intersect(entity.ApprovingPersonList, Person.Comparer).ToList().Count == 0))
				{
					await ShowMsg(CoreUtils.LocalizedStrings.DifferentApprovingPerson);
					return false;
				}
			}



			// The CCPart is fetched only while CCPartAsked is false.
			if (!entity.CCPartAsked)
			{
				IsBusy = true;
				try
				{
					await Service.CheckAccessibility();

					entity.CCPart = await Service.GetCirPartByComponentsParam(entity.TaskID);
				}
				catch (Exception e)
				{
					CoreUtils.HandleException(e, async s => await ShowMsg(s));
					return false;
				}
				finally
				{
					IsBusy = false;
				}
			}
			if (selection.Count > 0)
			{
				var currentCCPart = selection.FirstOrDefault(i => i.CCPart != null)?.CCPart;
				// Null IDs compare as empty, so two items without a CCPart match. An item with a
				// CCPart against one without is rejected.
				if ((currentCCPart?.ID ?? string.Empty) != (entity.CCPart?.ID ?? string.Empty))
				{
					// Names the selection's part, or the entity's part when the selection has
					// none.
					await ShowMsg(string.Format(CoreUtils.LocalizedStrings.CannotStartDiffCatTasks, currentCCPart?.Name ?? entity.CCPart.Name));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Toggling the mode clears every selection in both lists.
		/// </summary>
		public void SwitchShowSelection()
		{
			ShowSelection = !ShowSelection;

			foreach (StartTaskEntity entity in OrderItems)
			{
				entity.ShowSelection = ShowSelection;
				entity.IsSelected = false;
			}
			foreach (StartTaskEntity entity in CoactionItems)
			{
				entity.ShowSelection = ShowSelection;
				entity.IsSelected = false;
			}

			RaisePropertyChanged("ShowSelection");
			RaisePropertyChanged("StartCaption");
		}

		public List<string> GetSuggestions(string filter)
		{
			// An empty filter returns the stored list itself; any other filter returns a new list
			// of entries that start with it.
			return string.IsNullOrEmpty(filter) ? suggestions : suggestions.Where(i => i.StartsWith(filter)).ToList();
		}

		public object GetValue(string valueName)
		{
			// Returns the approval prompt followed by the names of all allowed approvers.
			if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
				return CoreUtils.LocalizedStrings.PersonNfcNeeded + string.Join(", ", ApprovingPersonList.Select(p => p.Name));

			if (string.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
				return CoreUtils.LocalizedStrings.LocationNfcNeeded + AttendPlace.Name;

			return null;
		}

		public ValuePickerResult SetValue(string valueName, object value)
		{
			if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// The value must be a string, or this cast throws.
				string code = (string)value;

				Person person = ApprovingPersonList.FirstOrDefault(p => p.BarCode == code);
				if (person == null)
					return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongPersonCode);
				else
				{
					ApprovedBy = person;
					RaisePropertyChanged("ApprovedBy");
				}
			}
			else if (string.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
			{
				string code = (string)value;
				// The scanned code goes through CheckGuid before it is compared with the place ID.
				string id = CoreUtils.CheckGuid(code);
				if (AttendPlace.ID != id)
					return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongLocationCode);
				AttendConfirmed = true;
				RaisePropertyChanged("AttendConfirmed");
			}

			// Also reached for any other value name, which returns success with an empty message.
			return new ValuePickerResult(true, "");
		}



		public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done) {}
	}
}
