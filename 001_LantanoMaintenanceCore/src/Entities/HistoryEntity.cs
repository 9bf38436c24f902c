/*
 * Read-only history list row. The constructor copies the service row's values, turns Duration into
 * hours-and-minutes text and maps the numeric Coaction attribute onto CoactionState.
 * ShowDetailCommand hands the row's ID to the showViewModel callback.
 */
using System;
using System.Windows.Input;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.Entities
{
    public class HistoryEntity : BaseEntity
    {
        public HistoryEntity(XElement row, Action<string> showViewModel)
        {
            var id = row.AttributeAsString("ID");
            ID = id;
            DocNo = row.AttributeAsString("DocNo");
            Priority = row.AttributeAsInt("Priority");
            StartTime = row.AttributeAsDateTimeString("StartTime");
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            Person = row.AttributeAsString("Person");
            State = row.AttributeAsString("State");
            WorkType = row.AttributeAsString("WorkType");
            Failure = row.AttributeAsInt("Failure");
            // Keeps only the time-of-day part, as 24-hour hours and minutes, e.g. 01:45.
            Duration = row.AttributeAsDateTime("Duration").ToString("HH:mm");
            var coaction = row.AttributeAsInt("Coaction");

            // 1 means HasCoaction and 2 means IsCoaction; 0 and any other value fall to
            // NoCoaction.
            if (coaction == 1)
                Coaction = CoactionState.HasCoaction;
            else if (coaction == 2)
                Coaction = CoactionState.IsCoaction;
            else
                Coaction = CoactionState.NoCoaction;

            // Captures the local id, so the command passes the ID read from the row.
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

        public string Person { get; private set; }

        public string State { get; private set; }

        public CoactionState Coaction { get; private set; }

        public string Duration { get; private set; }

        public ICommand ShowDetailCommand { get; private set; }
    }
}
