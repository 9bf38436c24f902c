/*
 * Turns one XML row into a read-only task view, merging several attributes into display strings
 * and filling fixed fallback texts where values are absent. After construction, approving persons
 * are added one by one. Approval is set either when the added person's ID equals Settings.UserID
 * or when a code given through the value-picker "Approval" entry matches a person's BarCode. Only
 * the picker path raises change notifications for Approved and ApproveBy.
 */
using MvvmCross.Core.ViewModels;
using Plugin.Settings;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Core.Service;
using Lantano.Maintenance.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
	public class StornoTaskEntity : BaseEntity, IValuePickerSource
    {
		public StornoTaskEntity(XElement row, Action<string> showViewModel) : base()
		{
			// Kept in a local so the detail command's lambda captures this row's ID.
			string id = row.AttributeAsString("ID");
			this.ID = id;
			this.DocNo = row.AttributeAsString("DocNo");
			this.Priority = row.AttributeAsInt("Priority");
			this.PriorityText = row.AttributeAsString("PriorityText");
			string attribute = row.AttributeAsDateTimeString("Deadline");
			// With no deadline, DeadlineAndDowntime stays null, and Downtime is read only when a
			// deadline exists. For example, a deadline "x" with Downtime "2h" gives "x, 2h".
			if (String.IsNullOrEmpty(attribute))
				this.Deadline = "neurčeno";
			else
			{
				this.Deadline = attribute;
				this.DeadlineAndDowntime = this.Deadline;
				attribute = row.AttributeAsString("Downtime");
				if (!String.IsNullOrEmpty(attribute))
					this.DeadlineAndDowntime += ", " + attribute;
			}
			this.StartTime = row.AttributeAsDateTimeString("StartTime");
			this.CirPath = row.AttributeAsString("CirPath");
			this.CirTask = row.AttributeAsString("CirTask");
			this.Failure = row.AttributeAsInt("Failure");
			this.WorkTypeChar = row.AttributeAsString("WorkTypeChar");
			this.WorkTypeAndReason = row.AttributeAsString("WorkType");
			attribute = row.AttributeAsString("WorkReason");
			if (!String.IsNullOrEmpty(attribute))
				this.WorkTypeAndReason += ", " + attribute;
			this.Who = row.AttributeAsString("Who");
			this.Whom = row.AttributeAsString("Whom");
			this.Coaction = row.AttributeAsString("Coaction");
			// Both parts are always joined, so a row lacking both attributes yields ", ".
			this.Created = row.AttributeAsDateTimeString("WhenCreated") + ", " + row.AttributeAsString("WhoCreated");
			// Updated remains null when WhenUpdated is missing, and WhoUpdated is then ignored.
			attribute = row.AttributeAsDateTimeString("WhenUpdated");
			if (!String.IsNullOrEmpty(attribute))
				this.Updated = attribute + ", " + row.AttributeAsString("WhoUpdated");
			this.UndefCat = row.AttributeAsString("UndefCatName");
			this.DocGroup = row.AttributeAsString("DocGroup");
			this.Quantity = row.AttributeAsInt("Quantity");
			attribute = row.AttributeAsString("Info");
			if (String.IsNullOrEmpty(attribute))
				this.Info = "žádná data k zobrazení";
			else
				this.Info = attribute;
			attribute = row.AttributeAsString("CatQty");
			if (!String.IsNullOrEmpty(attribute))
			{
				// Convert.ToInt32 rounds half to even, so a parsed 3.7 shows as 4 and 2.5 as 2.
				// CatQuantityText stays null when CatQty is absent.
				this.CatQuantityText = String.Format(
					"{0} {1}",
					Convert.ToInt32(CoreUtils.StringToDouble(attribute, 0)),
					row.AttributeAsString("CatQtyUom"));
			}
			this.HasCoaction = row.AttributeAsBool("HasCoaction");
			this.TaskId = row.AttributeAsString("TaskID");
			this.ApproveNeeded = row.AttributeAsBool("ApproveStorno");
			// The command ignores any parameter and just passes the captured ID to the callback.
			this.ShowDetailCommand = new MvxCommand(() => showViewModel(id));

		}

		public string ID { get; private set; }
		public string DocNo { get; private set; }
		public int Priority { get; private set; }
		public string PriorityText { get; private set; }
		public string Deadline { get; private set; }
		public string DeadlineAndDowntime { get; private set; }
		public string StartTime { get; private set; }
		public string CirPath { get; private set; }
		public string CirTask { get; private set; }
		public string WorkTypeAndReason { get; private set; }
		public string WorkTypeChar { get; private set; }
		public int Failure { get; private set; }
		public string Who { get; private set; }
		public string Whom { get; private set; }
		public string Created { get; private set; }
		public string Updated { get; private set; }
		public string UndefCat { get; private set; }
		public string DocGroup { get; private set; }
		public string Info { get; private set; }
		public int Quantity { get; private set; }
		public string CatQuantityText { get; private set; }
		public string Coaction { get; private set; }
		public bool HasCoaction { get; private set; }
		public string TaskId { get; private set; }
		public bool ApproveNeeded { get; private set; }
		public bool Approved { get { return approveBy != null; } }
		public string ApproveBy
		{
			get
			{
				// Before approval, this lists the names of all candidate approvers. Afterwards, it
				// gives only the approver's name.
				if (approveBy == null)
					return String.Join(", ", ApprovingPersonList.Select((p) => p.Name));
				return approveBy.Name;
			}
		}

		public string ApproveById { get { return approveBy?.ID; } }

		public ICommand ShowDetailCommand { get; private set; }

		public List<Person> ApprovingPersonList { get; } = new List<Person>();

		Person approveBy;

		internal void AddApprovingPerson(Person person)
		{
			// Duplicates are kept. If several added persons match the current user, the last one
			// becomes the approver. No property change is raised here, so bindings read the state
			// only when they next query it.
			ApprovingPersonList.Add(person);
			if (Settings.UserID == person.ID)
				approveBy = person;
		}

		#region IValuePickerSource implementation

		public object GetValue(string valueName)
		{
			// The name is matched case-insensitively, and any other name returns null.
			if (String.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
				return "Přiložte NFC tag jedné z těchto osob:\r\n" + String.Join(", ", ApprovingPersonList.Select((p) => p.Name)) ;
			return null;
		}

		public ValuePickerResult SetValue(string valueName, object value)
		{
			if (String.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// A value that is not a string makes this cast throw. If several persons share a
				// BarCode, the first in list order wins.
				string code = (string)value;
				Person person = ApprovingPersonList.FirstOrDefault((p) => p.BarCode == code);
				if (person == null)
					return new ValuePickerResult(false, "Přiložený kód není od žádné ze schvalujících osob");
				approveBy = person;
				OnPropertyChanged("Approved");
				OnPropertyChanged("ApproveBy");
			}
			// Names other than "Approval" also report success, without changing anything.
			return new ValuePickerResult(true, "");
		}

		public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
		{
		}
		#endregion
	}
}
