/*
 * Maps one row of the started-maintenance list into a list item and gives it a command that hands
 * the row's ID to the callback passed to the constructor.
 */
using System.Xml.Linq;
using System;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace Lantano.Maintenance.Core.Entities
{
	public class StartedMaintenanceEntity : BaseEntity
	{
        public string ID { get; private set; }
		public string DocNo { get; private set; }
        public int Priority { get; private set; }
		public string StartTime { get; private set; }
		public string CirPath { get; private set; }
		public string CirTask { get; private set; }
		public string WorkType { get; private set; }
		public int Failure { get; private set; }
		public CoactionState Coaction { get; private set; }
		public int Quantity { get; private set; }
        public string Person { get; private set; }
        public ICommand ShowDetailCommand { get; private set; }

		public StartedMaintenanceEntity(XElement row, Action<string> showViewModel)
		{
			this.ID = row.AttributeAsString("ID");
			this.DocNo = row.AttributeAsString("DocNo");
            this.Priority = row.AttributeAsInt("Priority");
			this.StartTime = row.AttributeAsDateTimeString("StartTime");
			this.CirPath = row.AttributeAsString("CirPath");
			this.CirTask = row.AttributeAsString("CirTask");
			this.WorkType = row.AttributeAsString("WorkTypeChar");
			this.Failure = row.AttributeAsInt("Failure");
            this.Quantity = row.AttributeAsInt("Quantity");
            this.Person = row.AttributeAsString("Person");
            // Coaction code 1 maps to HasCoaction, 2 maps to IsCoaction, and any other value,
            // including 0, maps to NoCoaction.
            var coaction = row.AttributeAsInt("Coaction");
            if (coaction == 1)
                this.Coaction = CoactionState.HasCoaction;
            else if (coaction == 2)
                this.Coaction = CoactionState.IsCoaction;
            else
                this.Coaction = CoactionState.NoCoaction;
            // The lambda captures this local, so the command passes the ID that was read at
            // construction.
            var id = ID;
            // Each execution calls showViewModel again with the same ID, because the command has
            // no can-execute check.
            this.ShowDetailCommand = new MvxCommand(() => {
                showViewModel.Invoke(id);
            });
		}
	}
}
