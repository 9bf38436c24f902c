/*
 * Turns one XML row element into a read-only list entry, copying its attributes into properties
 * and building a command that hands the row's ID to a callback supplied by the caller. The isOrder
 * flag decides which date attribute fills DeadlineOrStartTime, and the integer coaction code is
 * turned into a CoactionState value.
 */
using System;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Core.Entities
{
    public class OrderEntity:BaseEntity
    {
        public OrderEntity(XElement row,bool isOrder,Action<string> showViewModel)
        {
            var id = row.AttributeAsString("ID");
            ID=id;
            IsOrder=isOrder;
            DocNo = row.AttributeAsString("DocNo");
            Priority = row.AttributeAsInt("Priority");
            // Orders show the "Deadline" attribute and other rows show "StartTime", so one
            // property holds whichever date applies to the row.
            if (isOrder)
            {
                DeadlineOrStartTime = row.AttributeAsDateTimeString("Deadline");
            }
            else
            {
                DeadlineOrStartTime = row.AttributeAsDateTimeString("StartTime");
            }
            CirPath = row.AttributeAsString("CirPath");
            CirTask = row.AttributeAsString("CirTask");
            WorkType = row.AttributeAsString("WorkType");
            Failure = row.AttributeAsInt("Failure");

            Quantity = row.AttributeAsInt("Quantity");
            var coaction = row.AttributeAsInt("Coaction");
            // Code 1 maps to HasCoaction and 2 to IsCoaction; any other value, such as 0, becomes
            // NoCoaction.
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
            this.Person = row.AttributeAsString("Who");

            // The lambda captures the local id, so running ShowCommand passes this row's ID to
            // showViewModel.
            ShowCommand = new MvxCommand(()=>showViewModel.Invoke(id));
        }

        public string ID { get; private set; }
        public bool IsOrder { get; private set; }
        public string DocNo { get;private set; }
        public int Priority { get;private set; }
        public string DeadlineOrStartTime { get;private set; }
        public string CirPath { get;private set; }
        public string CirTask { get;private set; }
        public string WorkType { get;private set; }
        public int Failure { get;private set; }
        public CoactionState Coaction { get;private set; }
        public int Quantity { get;private set; }
        public string Person { get;private set; }
        public System.Windows.Input.ICommand ShowCommand { get;private set; }
    }
}
