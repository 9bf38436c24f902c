/*
 * Represents one row of the started-task list, read once from an XML element, with a command that
 * opens the task's detail by ID. The numeric Coaction attribute is mapped onto a CoactionState
 * value.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System;
    using System.Windows.Input;
    using MvvmCross.Core.ViewModels;
    using System.Xml.Linq;

    public class StartedTaskEntity : BaseEntity
    {
        public StartedTaskEntity(XElement row, Action<string> showViewModel)
        {
            string id = row.AttributeAsString("ID");
            ID = id;
            DocNo = row.AttributeAsString("DocNo");
            Priority = row.AttributeAsInt("Priority");
            StartTime = row.AttributeAsDateTimeString("StartTime");
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            // WorkType is read from the WorkTypeChar attribute.
            WorkType = row.AttributeAsString("WorkTypeChar");
            Failure = row.AttributeAsInt("Failure");
            Quantity = row.AttributeAsInt("Quantity");
            Person = row.AttributeAsString("Person");
            // 1 maps to HasCoaction and 2 to IsCoaction; every other value, including 0, becomes
            // NoCoaction.
            int coaction = row.AttributeAsInt("Coaction");
            if (coaction == 1)
            {
                Coaction = CoactionState.HasCoaction;
            }
            else if (coaction == 2)
            {
                Coaction = CoactionState.IsCoaction;
            }
            else
            {
                Coaction = CoactionState.NoCoaction;
            }
            // The captured local id is passed to showViewModel when the command runs.
            ShowDetailCommand = new MvxCommand(() => showViewModel(id));
        }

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
    }
}
