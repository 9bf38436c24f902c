/*
 * Represents one row of a request list, copied once from an XML element into read-only properties,
 * with a command that opens that request's detail.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System;
    using System.Windows.Input;
    using MvvmCross.Core.ViewModels;
    using System.Xml.Linq;

    public class RequestEntity : BaseEntity
    {
        public RequestEntity(XElement row, Action<string> showViewModel)
        {
            // The ID is captured in a local, so ShowCommand always passes the value read here to
            // showViewModel.
            string id = row.AttributeAsString("ID");
            ID = id;
            DocNo = row.AttributeAsString("DocNo");
            // Priority and Failure are parsed as integers; the remaining attributes are kept as
            // text.
            Priority = row.AttributeAsInt("Priority");
            Requested = row.AttributeAsDateTimeString("Requested");
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            Person = row.AttributeAsString("Person");
            State = row.AttributeAsString("State");
            StateTextColor = row.AttributeAsString("StateTextColor");
            WorkType = row.AttributeAsString("WorkType");
            Failure = row.AttributeAsInt("Failure");
            ShowCommand = new MvxCommand(() => showViewModel(id));
        }

        public string ID { get; private set; }

        public string DocNo { get; private set; }

        public int Priority { get; private set; }

        public string Requested { get; private set; }

        public string CirPath { get; private set; }

        public string CirTask { get; private set; }

        public string WorkType { get; private set; }

        public int Failure { get; private set; }

        public string Person { get; private set; }

        public string State { get; private set; }

        public string StateTextColor { get; private set; }

        public ICommand ShowCommand { get; private set; }
    }
}
