/*
 * Backs a form for reporting a new critical error: it loads the reporter and the machine and
 * error-type lists from Service, lets a value picker read and write fields by name, and submits
 * them. Refresh with isNew true must run first, since it fills the machine list and reporter ID;
 * LoadShiftList then fills shifts for the picked machine; CreateNewCritical sends the values and
 * resets the form. GetItemsSource hands out the list objects themselves, so a picker sees later
 * changes to them. Each operation runs an async lambda as an Action, so callers regain control
 * before the work ends and learn of completion only through the callbacks or IsLoading/IsBusy.
 */
using System;
using System.Xml.Linq;
using static Lantano.Maintenance.Core.CoreUtils;
using Lantano.Maintenance.Core.Entities;
using System.Collections;
using System.Collections.Generic;

namespace Lantano.Maintenance.Core.ViewModels
{
	public class CriticalNewViewModel : BaseViewModel, IValuePickerSource, IListValuePickerSource
	{
		readonly List<Item> machineList = new List<Item>();
		/// <summary>
		/// Rebuilt by LoadShiftList for each picked machine, clearing it first so shifts of an
		/// earlier machine do not remain.
		/// </summary>
		readonly List<Item> shiftList = new List<Item>();
		readonly List<Item> errorTypeList = new List<Item>();

		/// <summary>
		/// Reporter ID from GetCriticalNew, sent by CreateNewCritical; only the name is exposed.
		/// </summary>
		private string ReportedByID;

		public override void Refresh(bool isNew)
		{
			// A refresh that is not new keeps the loaded state and does nothing.
			if (!isNew)
			{
				return;
			}

			// As an Action this lambda is async void: action() returns at the first await, and
			// errors must be caught inside it because no caller can observe them.
			Action action = async () =>
			{
				try
				{
					await Service.CheckAccessibility();

					XElement element = await Service.GetCriticalNew();
					// A null answer is treated as the user not being among the reporters; the
					// message reaches HandleException.
					if (element == null)
						throw new Exception(LocalizedStrings.PersonNotInSubjects);

					ReportedByID = element.AttributeAsString("ReportedByID");
					ReportedByName = element.AttributeAsString("ReportedByName");
					ErrorTime = DateTime.Now;

					foreach (XElement item in await Service.GetMachineList())
					{
						Item itemEntity = new Item(item);
						machineList.Add(itemEntity);
					}

					foreach (XElement item in await Service.GetErrorTypeList())
					{
						Item itemEntity = new Item(item);
						errorTypeList.Add(itemEntity);
					}

					// Raised after all loads so bound views update once the lists and reporter are
					// in place.
					RaisePropertyChanged(() => Machine);
					RaisePropertyChanged(() => Shift);
					RaisePropertyChanged(() => ErrorTime);
					RaisePropertyChanged(() => ErrorTimeText);
					RaisePropertyChanged(() => ErrorType);
					RaisePropertyChanged(() => ReportedByName);
					RaisePropertyChanged(() => Comment);
				}
				catch (Exception exception)
				{
					HandleException(exception, isNew);
				}
				finally
				{
					IsLoading = false;
				}
			};
			// Set before starting so the flag is up before the first await yields; the finally
			// clears it on success and failure alike.
			IsLoading = true;
			action();
		}

		public void LoadShiftList(Action successed)
		{
			// Without a selected machine there is nothing to query, and IsBusy stays untouched.
			if (string.IsNullOrEmpty(this.Machine?.ID))
				return;

			Action action = async () =>
			{
				try
				{
					await Service.CheckAccessibility();

					IEnumerable<XElement> result = await Service.GetShiftList(Machine?.ID, null);
					this.shiftList.Clear();
					foreach (var item in result)
					{
						var itemEntity = new Item(item);
						this.shiftList.Add(itemEntity);
					}

					// Called only after the list is rebuilt, never on failure.
					successed();
				}
				catch (Exception ex)
				{
					HandleException(ex, false);
				}
				finally
				{
					IsBusy = false;
				}
			};
			IsBusy = true;
			action();
		}

		public void CreateNewCritical(Action successed)
		{
			Action action = async () =>
			{
				try
				{
					await Service.CheckAccessibility();

					// Machine, Shift and ErrorType are dereferenced directly, so IsReady should
					// hold first; a null here throws into the catch.
					await this.Service.CreateNewCritical(this.Machine.ID,
															this.Shift.ID,
															this.ErrorTime,
															this.ReportedByID,
															this.ErrorType.ID,
															this.Comment);

					// After a successful submit the picked values are cleared, while the reporter
					// stays for the next report.
					this.Machine = null;
					this.Shift = null;
					this.ErrorTime = DateTime.Now;
					this.ErrorType = null;
					this.Comment = null;

					this.RaisePropertyChanged(() => this.Machine);
					this.RaisePropertyChanged(() => this.Shift);
					this.RaisePropertyChanged(() => this.ErrorTime);
					this.RaisePropertyChanged(() => this.ErrorTimeText);
					this.RaisePropertyChanged(() => this.ErrorType);
					this.RaisePropertyChanged(() => this.ReportedByName);
					this.RaisePropertyChanged(() => this.Comment);

					successed();
				}
				catch (Exception ex)
				{
					HandleException(ex, false);
				}
				finally
				{
					IsBusy = false;
				}
			};
			IsBusy = true;
			action();

		}
		public Item Machine
		{
			get;
			private set;
		}

		public Item Shift
		{
			get;
			private set;
		}

		public DateTime ErrorTime
		{
			get;
			private set;
		}

		public string ErrorTimeText
		{
			get
			{
				// 24-hour time without date, e.g. 14:05 for 2:05 pm.
				return this.ErrorTime.ToString("HH:mm");
			}
		}

		public Item ErrorType
		{
			get;
			private set;
		}

		public string ReportedByName
		{
			get;
			private set;
		}

		public string Comment
		{
			get;
			private set;
		}

		/// <summary>
		/// Set by every SetValue call; nothing here sets it back to false.
		/// </summary>
		public bool Changed
		{
			get;
			private set;
		}

		/// <summary>
		/// Comment is optional; the three picker selections are required.
		/// </summary>
		public bool IsReady
		{
			get
			{
				return
					  this.Machine != null
					  && this.Shift != null
					  && this.ErrorType != null;
			}
		}

		/// <summary>
		/// Only the two free-entry values are readable; other names give null.
		/// </summary>
		public object GetValue(string valueName)
		{
			if (string.Compare(valueName, "ErrorTime", StringComparison.OrdinalIgnoreCase) == 0)
				return this.ErrorTime;
			if (string.Compare(valueName, "Comment", StringComparison.OrdinalIgnoreCase) == 0)
				return this.Comment;
			return null;
		}

		/// <summary>
		/// Names match case-insensitively and value is cast to the field's type, so a wrong type
		/// throws InvalidCastException; ErrorTime also raises ErrorTimeText, which derives from it.
		/// </summary>
		public ValuePickerResult SetValue(string valueName, object value)
		{
			if (string.Compare(valueName, "Machine", StringComparison.OrdinalIgnoreCase) == 0)
			{
				this.Machine = (Item)value;
				RaisePropertyChanged(() => Machine);
			}
			else if (string.Compare(valueName, "Shift", StringComparison.OrdinalIgnoreCase) == 0)
			{
				this.Shift = (Item)value;
				RaisePropertyChanged(() => Shift);
			}
			else if (string.Compare(valueName, "ErrorTime", StringComparison.OrdinalIgnoreCase) == 0)
			{
				this.ErrorTime = (DateTime)value;
				RaisePropertyChanged(() => ErrorTime);
				RaisePropertyChanged(() => ErrorTimeText);
			}
			else if (string.Compare(valueName, "ErrorType", StringComparison.OrdinalIgnoreCase) == 0)
			{
				this.ErrorType = (Item)value;
				RaisePropertyChanged(() => ErrorType);
			}
			else if (string.Compare(valueName, "Comment", StringComparison.OrdinalIgnoreCase) == 0)
			{
				this.Comment = (string)value;
				RaisePropertyChanged(() => Comment);
			}
			this.Changed = true;
			RaisePropertyChanged(() => Changed);
			return new ValuePickerResult(true, string.Empty);
		}

		public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
		{
		}

		/// <summary>
		/// Unknown names return null, meaning no list.
		/// </summary>
		public IList GetItemsSource(string valueName)
		{
			if (string.Compare(valueName, "Machine", StringComparison.OrdinalIgnoreCase) == 0)
				return this.machineList;

			if (string.Compare(valueName, "Shift", StringComparison.OrdinalIgnoreCase) == 0)
				return this.shiftList;

			if (string.Compare(valueName, "ErrorType", StringComparison.OrdinalIgnoreCase) == 0)
				return this.errorTypeList;

			return null;
		}

		/// <summary>
		/// Each list displays its items' Name; unknown names give an empty path.
		/// </summary>
		public string GetDisplayMemberPath(string valueName)
		{
			if (string.Compare(valueName, "Machine", StringComparison.OrdinalIgnoreCase) == 0)
				return "Name";

			if (string.Compare(valueName, "Shift", StringComparison.OrdinalIgnoreCase) == 0)
				return "Name";

			if (string.Compare(valueName, "ErrorType", StringComparison.OrdinalIgnoreCase) == 0)
				return "Name";

			return string.Empty;
		}
	}
}
