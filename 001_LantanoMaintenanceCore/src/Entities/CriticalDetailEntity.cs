/*
 * Holds one editable record from a service row, with machine, shift and error type held as Item
 * selections from picker lists. The constructor keeps the row's IDs. The AddMachine, AddShift and
 * AddErrorType calls then fill the lists and preselect items whose ID matches, so the selections
 * stay null until such items arrive. A picker reads the lists through the explicit interface
 * members and writes choices through SetValue, which notifies and sets Changed. LoadShiftList
 * refreshes the shift list from the web service in the background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    using MvvmCross.Platform;
    using Services;

    public class CriticalDetailEntity : BaseEntity, IValuePickerSource, IListValuePickerSource
    {
        private readonly string shiftName;
        private readonly string errorTypeID;
        private readonly string errorTypeName;
        private readonly string machineID;
        private readonly string machineName;
        /// <summary>
        /// These backing lists are handed out by reference through GetItemsSource, so later
        /// additions or a shift reload show up in the same list instance.
        /// </summary>
        private readonly List<Item> machineList = new List<Item>();
        private readonly List<Item> shiftList = new List<Item>();
        private readonly List<Item> errorTypeList = new List<Item>();
        private readonly IMmsWebService service;

        public CriticalDetailEntity(string id, XElement row)
        {
            ID = id;
            machineID = row.AttributeAsString("MachineID");
            machineName = row.AttributeAsString("Machine");
            ShiftId = row.AttributeAsString("ShiftID");
            shiftName = row.AttributeAsString("Shift");

            ErrorTime = row.AttributeAsDateTime("ErrorTime");
            ReportedBy = row.AttributeAsString("ReportedBy");
            errorTypeID = row.AttributeAsString("ErrorTypeID");
            errorTypeName = row.AttributeAsString("ErrorType");
            Comment = row.AttributeAsString("Comment");

            service = Mvx.Resolve<IMmsWebService>();
        }

        /// <summary>
        /// Starts the reload and returns at once, and successed or failed runs later. Neither
        /// callback runs when no machine is selected.
        /// </summary>
        public void LoadShiftList(Action successed, Action<string> failed)
        {
            if (string.IsNullOrEmpty(Machine?.ID))
                return;

            // Async void local function with every exception caught inside. The list is cleared
            // only after both service calls succeed, so a failing call leaves the earlier list
            // untouched.
            async void GetShiftList()
            {
                try
                {
                    await service.CheckAccessibility();
                    // Passes the selected machine ID and the current shift's ID, which is null
                    // while no shift is selected.
                    var shiftListRows = await service.GetShiftList(Machine?.ID, Shift?.ID);
                    shiftList.Clear();
                    foreach (var row in shiftListRows)
                    {
                        shiftList.Add(new Item(row));
                    }

                    successed();
                }
                catch (Exception ex)
                {
                    CoreUtils.HandleException(ex, failed);
                }
            }

            GetShiftList();
        }

        public string ID { get; private set; }

        public Item Machine { get; private set; }

        public Item Shift { get; private set; }

        /// <summary>
        /// Public field rather than property. AddShift compares against it to preselect the shift,
        /// so it must hold the right ID before the shift items are added.
        /// </summary>
        public string ShiftId;

        public DateTime ErrorTime { get; private set; }

        /// <summary>
        /// Shows 24-hour hours and minutes only, e.g. 14:05, and leaves out the date part.
        /// </summary>
        public string ErrorTimeText => ErrorTime.ToString("HH:mm");

        public string ReportedBy { get; private set; }

        public Item ErrorType { get; private set; }

        public string Comment { get; private set; }

        public bool Changed { get; private set; }

        public bool IsReady => Machine != null && Shift != null && ErrorTime != null && ErrorType != null;

        #region Adding to lists

        /// <summary>
        /// Adds the item to the picker list and selects it only while nothing is selected and its
        /// ID equals the row's MachineID. With duplicate IDs the first one added wins, and a choice
        /// made through SetValue is not overwritten.
        /// </summary>
        public void AddMachine(Item item)
        {
            machineList.Add(item);
            if (Machine == null && machineID == item.ID)
                Machine = item;
        }

        public void AddShift(Item item)
        {
            shiftList.Add(item);
            if (Shift == null && ShiftId == item.ID)
                Shift = item;
        }

        public void AddErrorType(Item item)
        {
            errorTypeList.Add(item);
            if (ErrorType == null && errorTypeID == item.ID)
                ErrorType = item;
        }

        #endregion Adding to lists

        #region IValuePickerSource

        /// <summary>
        /// Only Comment can be read back; every other name, including the list-backed ones, yields
        /// null.
        /// </summary>
        public object GetValue(string valueName)
        {
            if (string.Compare(valueName, "Comment", StringComparison.OrdinalIgnoreCase) == 0)
                return Comment;
            return null;
        }

        /// <summary>
        /// Names match case-insensitively, so "shift" sets Shift. Item values go through 'as', so a
        /// value of another type clears the selection. ErrorTime is unboxed and throws on null or a
        /// non-DateTime. An unknown name changes nothing, yet still sets Changed and reports
        /// success.
        /// </summary>
        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, "Machine", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Machine = value as Item;
                OnPropertyChanged(nameof(Machine));
            }
            else if (string.Compare(valueName, "Shift", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Shift = value as Item;
                OnPropertyChanged(nameof(Shift));
            }
            else if (string.Compare(valueName, "ErrorTime", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ErrorTime = (DateTime)value;
                OnPropertyChanged(nameof(ErrorTime));
                OnPropertyChanged(nameof(ErrorTimeText));
            }
            else if (string.Compare(valueName, "ErrorType", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ErrorType = value as Item;
                OnPropertyChanged(nameof(ErrorType));
            }
            else if (string.Compare(valueName, "Comment", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Comment = (string)value;
                OnPropertyChanged(nameof(Comment));
            }
            Changed = true;
            OnPropertyChanged(nameof(Changed));
            return new ValuePickerResult(true, "");
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
        }
        #endregion IValuePickerSource

        #region IListValuePickerSource Members

        /// <summary>
        /// Returns the live backing list for each list-backed name and null for any other name.
        /// </summary>
        IList IListValuePickerSource.GetItemsSource(string valueName)
        {
            if (string.Compare(valueName, "Machine", StringComparison.OrdinalIgnoreCase) == 0)
                return machineList;
            if (string.Compare(valueName, "Shift", StringComparison.OrdinalIgnoreCase) == 0)
                return shiftList;
            if (string.Compare(valueName, "ErrorType", StringComparison.OrdinalIgnoreCase) == 0)
                return errorTypeList;
            return null;
        }

        /// <summary>
        /// Every list shows its items through Item.Name, and other names get an empty path.
        /// </summary>
        string IListValuePickerSource.GetDisplayMemberPath(string valueName)
        {
            if (string.Compare(valueName, "Machine", StringComparison.OrdinalIgnoreCase) == 0)
                return "Name";
            if (string.Compare(valueName, "Shift", StringComparison.OrdinalIgnoreCase) == 0)
                return "Name";
            if (string.Compare(valueName, "ErrorType", StringComparison.OrdinalIgnoreCase) == 0)
                return "Name";
            return string.Empty;
        }

        #endregion IListValuePickerSource Members
    }
}
