/*
 * Runs the screen that starts maintenance on a picked task. The view reads and writes each field
 * by a string name through GetValue, SetValue and SetValueByCode, and gets list contents from
 * GetItemsSource and GetDisplayMemberPath. Setting "Task" calls LoadTaskInfo, which reads the
 * server's flags for that task into private fields. The Show*, CatID and IsReady getters combine
 * those fields to decide what the view offers. Serial and location lists are fetched on demand by
 * LoadSerialNoList and LoadLocationList. Once IsReady holds, StartMaintenanceByTask checks the
 * task with the server, sends every selection and clears the form for the next task.
 */
using MvvmCross.Core.ViewModels;
using Plugin.Connectivity;
using Plugin.Settings;
using Lantano.Maintenance.Core.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.ViewModels
{
    /// <summary>
    /// Both picker interfaces address values by a string name, and every branch below compares
    /// names ordinally and ignoring case, so "note" and "NOTE" reach the same field.
    /// </summary>
    public class StartNewTaskViewModel : BaseViewModel, IValuePickerSource, IListValuePickerSource
    {
        /// <summary>
        /// Set only by SetValue("Task"). It is cleared after a successful start or when
        /// LoadTaskInfo rejects the task, and most getters read null as "no task picked".
        /// </summary>
        public TaskItem Task { get; private set; }
        public string Note { get; private set; }
        public bool IsStockIn { get; private set; }
        public string SerialNo { get; private set; }
        /// <summary>
        /// Checks run in a fixed order. Non-stock tasks never show a serial. Undefined-part tasks
        /// depend on the picked defined part. Otherwise a usable variant list lets the selected
        /// variant decide, and without one the task's HasSerialNo flag decides. Example: a stock
        /// task with a defined part and two variants loaded but none picked gives false.
        /// </summary>
        public bool ShowSerialNo
        {
            get
            {
                if (isStockTask)
                {
                    if (IsUndefPart)
                    {
                        return DefinedPartFilled && DefinedPart.HasSerialNo;
                    }
                    else
                    {
                        if (CanUseVariant)
                        {
                            return SelectedVariant != null && SelectedVariant.HasSerialNo;
                        }
                        else
                        {
                            return hasSerialNo;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        public bool IsUndefPart { get; private set; }
        public DefinedPartEntity DefinedPart { get; private set; }
        public bool DefinedPartFilled { get { return DefinedPart != null; } }
        /// <summary>
        /// Quantity entry exists only for stock tasks with an undefined part, and the value entered
        /// under "CatQty" is stored in DefinedPart.Quantity.
        /// </summary>
        public bool ShowCatQuantity { get { return isStockTask && IsUndefPart; } }
        /// <summary>
        /// Target location for a stock move, filled from the "NewLocation" list or a scanned code
        /// and sent as the new location on start.
        /// </summary>
        public LocationItem NewLocationItem { get; private set; }
        private LocationItem locationItem;
        /// <summary>
        /// The setter raises its own notification, so SetValue branches can assign it directly.
        /// StartMaintenanceByTask and LoadTaskInfo write the backing field instead, and that raises
        /// nothing for LocationItem.
        /// </summary>
        public LocationItem LocationItem 
        { 
            get 
            {
                return locationItem;
            } 
            set
            {
                locationItem = value;
                RaisePropertyChanged(() => LocationItem);
            }
        }
        /// <summary>
        /// Unlike ShowSerialNo, the variant check comes before the undefined-part check. When
        /// variants are usable, the selected variant decides even for an undefined part.
        /// </summary>
        public bool ShowLocation
        {
            get
            {
                if (isStockTask)
                {
                    if (CanUseVariant)
                    {
                        return SelectedVariant != null && SelectedVariant.CanChangeLocation;
                    }
                    else
                    {
                        if (IsUndefPart)
                        {
                            return DefinedPartFilled && DefinedPart.CanChangeLocation;
                        }
                        else
                        {
                            return canChangeLocation;
                        }
                    }                    
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Only stock moves (StockTaskFlag 2) ask for a target location. It appears as soon as the
        /// variant or defined part it depends on is picked, and at once for a plain part.
        /// </summary>
        public bool ShowNewLocation
        {
            get
            {                
                if (isStockMove)
                {
                    if (CanUseVariant)
                    {
                        return SelectedVariant != null;
                    }
                    else
                    {
                        if (IsUndefPart)
                        {
                            return DefinedPartFilled;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// For any task that isn't stock-in, it tells the user what the source location list is
        /// filtered by. A null part name adds nothing, and the serial part is added only when a
        /// serial exists. Example: part "X" with serial "S1" gives FilteredForCatInfo + "X" +
        /// WithSerNoInfo + "S1".
        /// </summary>
        public string LocationFilterText
        {
            get
            {
                if (!IsStockIn)
                {
                    return (CoreUtils.LocalizedStrings.FilteredForCatInfo) + 
                        (DefinedPart?.Name) +
                        (string.IsNullOrEmpty(SerialNo) ? string.Empty : CoreUtils.LocalizedStrings.WithSerNoInfo + SerialNo);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Backing lists for the pickers. serialNoList is emptied whenever the part it was loaded
        /// for changes. newLocationList is only appended to and is reused once it has items.
        /// locationList is rebuilt on every source-location load.
        /// </summary>
        private readonly List<Item> serialNoList = new List<Item>();
        private readonly List<LocationItem> newLocationList = new List<LocationItem>();
        private readonly List<LocationItem> locationList = new List<LocationItem>();
        
        /// <summary>
        /// Copied from the task's ApproveStart flag; while true, IsReady waits for Approved.
        /// </summary>
        public bool ApproveNeeded { get; private set; }
        public bool Approved { get { return Task?.ApprovedBy != null; } }
        /// <summary>
        /// Before approval it lists every approving person's name joined by ", ", after approval it
        /// gives only the approver's name, and with no task it is empty.
        /// </summary>
        public string ApproveBy
        {
            get
            {
                if (Task?.ApprovedBy == null)
                    return (Task == null) ? string.Empty : string.Join(", ", Task.ApprovingPersonList.Select(p => p.Name));
                else
                    return Task?.ApprovedBy.Name;
            }
        }
        
        /// <summary>
        /// Filled in LoadTaskInfo only when the task has the IsVariant flag, and cleared at the
        /// start of every task load.
        /// </summary>
        private readonly List<VariantItem> variantList = new List<VariantItem>();
       
        /// <summary>
        /// The flag alone is not enough. If the server returns no variants, the part-level settings
        /// (defined part or task flags) decide instead.
        /// </summary>
        public bool CanUseVariant { get { return isVariant && variantList.Count > 0; } }
        /// <summary>
        /// The public setter raises no notification; SetValue("VariantList") raises it along with
        /// the dependent visibility properties.
        /// </summary>
        public VariantItem SelectedVariant { get; set; }

        /// <summary>
        /// Catalog id used for serial and location lookups: the selected variant's CatID, else the
        /// defined part's ID, else the task's PartCatID. It is null when variants are usable but
        /// none is picked yet.
        /// </summary>
        public string CatID
        {
            get
            {
                if (CanUseVariant)
                {
                    return SelectedVariant?.CatID;
                }
                else
                {
                    if (IsUndefPart)
                    {
                        return DefinedPart?.ID;
                    }
                    else
                    {
                        return partCatID;
                    }
                }
            }
        }
        
        /// <summary>
        /// Example: a task that needs approval and has no attendance place stays not ready until a
        /// scanned code matches one of its approving persons.
        /// </summary>
        public bool IsReady { get { return Task != null && (!ApproveNeeded || Approved) && (!AttendNeeded || AttendConfirmed); } }

        /// <summary>
        /// Sent with the start request and reset to false afterwards. Its public setter raises no
        /// notification, and AllowDowntime comes from the task's AllowDowntime flag.
        /// </summary>
        public bool IsDowntime { get; set; }
        public bool AllowDowntime { get; private set; }

        /// <summary>
        /// An attendance place exists only when the task info carried a non-empty AttPlaceID. It is
        /// then confirmed by scanning that place's code under "Attendance".
        /// </summary>
        public bool AttendNeeded { get { return attendPlace != null; } }
        public bool AttendConfirmed { get; private set; }
        public string AttendText 
        { 
            get 
            {
                if (attendPlace == null)
                {
                    return string.Empty;
                }
                else
                {
                    if (AttendConfirmed)
                    {
                        return CoreUtils.LocalizedStrings.AttendanceConfirmed;
                    }
                    else
                    {
                        return CoreUtils.LocalizedStrings.AttendanceNeeded + attendPlace.Name;
                    }
                }
            } 
        }
        
        /// <summary>
        /// Filled by LoadTaskInfo from the task's StockTaskFlag: any non-zero value sets
        /// isStockTask, 1 sets IsStockIn, 2 sets isStockMove and 3 sets isStockOut. The other
        /// fields are copied from attributes of the same name.
        /// </summary>
        private bool isStockTask = false;
        private bool isStockMove = false;
        private bool isStockOut = false;
        private bool isCatQuantity = false;
        private bool hasSerialNo = false;
        private bool canChangeLocation = false;
        private bool isVariant = false;
        private string partCatID = string.Empty;
        Item attendPlace = null;
        
        /// <summary>
        /// Only clears IsLoading. Task data is loaded when a task is picked, not on refresh.
        /// </summary>
        public override void Refresh(bool isNew = false)
        {
            IsLoading = false;
        }

        /// <summary>
        /// successed is called only when the list is available. When ShowSerialNo is false, it
        /// returns without calling it and without touching IsBusy. A failed load goes to
        /// HandleException and successed is not called.
        /// </summary>
        public void LoadSerialNoList(Action successed)
        {
            if (!ShowSerialNo)
            {
                return;
            }
            // The serial list is cached until a task, variant or defined part is picked; picking
            // any of them clears it. Reloading it for an unchanged part is not needed.
            if (serialNoList.Count > 0)
            {
                successed();
            }
            else
            {
                // An async lambda stored as Action runs as async void, so the caller doesn't wait
                // for it. Exceptions have to be caught inside, and IsBusy is reset in finally when
                // the work ends, not when this method returns.
                Action load = async () =>
                {
                    try
                    {
                        await Service.CheckAccessibility();

                        // Each XML element the service returns becomes one Item, and the picked
                        // item's ID is later taken as the serial number.
                        var xItems = await Service.GetSerialNoList(CatID);
                        foreach (XElement xSerialNo in xItems)
                        {
                            var item = new Item(xSerialNo);
                            serialNoList.Add(item);
                        }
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
                };
                IsBusy = true;
                load();
            }
        }

        /// <summary>
        /// newLocation picks the target list for a move instead of the source list. The guard
        /// returns silently when there is no catalog id, except when loading targets for a stock
        /// move. Example: a move with no variant picked may load targets but not sources.
        /// </summary>
        public void LoadLocationList(bool newLocation, Action successed)
        {
            if (string.IsNullOrEmpty(CatID) && !((newLocation) && (isStockMove)))
            {
                return;
            }
            // Targets are cached once loaded. Sources are always reloaded because they depend on
            // the current CatID and SerialNo.
            if (newLocation && newLocationList.Count > 0)
            {
                successed();
            }
            else
            {
                if (!newLocation)
                {
                    locationList.Clear();
                }
                Action loadList = async () =>
                {
                    try
                    {
                        await Service.CheckAccessibility();

                        // Action type sent to the server: 4 for target locations; otherwise 0 for
                        // stock-in, 1 for stock-out and 2 for the rest. The same 0/1/2 mapping is
                        // passed to CoreUtils.CheckLocation when a serial is picked.
                        var actType = newLocation ? 4 : IsStockIn ? 0 : isStockOut ? 1 : 2;
                        var xItems = await Service.GetLocationList(actType, CatID, SerialNo);
                        foreach (XElement xLoc in xItems)
                        {
                            var item = new LocationItem(xLoc);
                            if (newLocation)
                            {
                                newLocationList.Add(item);
                            }
                            else
                            {
                                locationList.Add(item);
                            }
                        }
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
                };
                IsBusy = true;
                loadList();
            }
        }

        /// <summary>
        /// Needs a picked task, since Task.ID is read at once. If the server's pre-check fails,
        /// failed gets its message and no state changes. Exceptions go to CoreUtils.HandleException
        /// together with failed.
        /// </summary>
        public void StartMaintenanceByTask(Action successed, Action<string> failed)
        {
            Action start = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    var result = await Service.CanStartMaintenanceByCir(Task.ID);
                    if (result.Success)
                    {
                        // Optional selections go as null when nothing was picked: no approver,
                        // variant, defined part, location or new location.
                        await Service.StartMaintenanceByCir(
                            Task.ID,
                            Task.ApprovedBy?.ID,
                            SelectedVariant?.ID,
                            DefinedPart?.ID,
                            DefinedPart?.Quantity,
                            SerialNo,
                            locationItem?.ID,
                            NewLocationItem?.ID,
                            Note,
                            IsDowntime);
                        
                        // Clears the per-task state so the form is empty for the next task. The
                        // notifications follow the assignments, so bound controls and IsReady read
                        // the cleared values.
                        Task = null;
                        
                        ApproveNeeded = false;
                        DefinedPart = null;
                        locationItem = null;
                        isStockTask = false;
                        isStockMove = false;
                        IsUndefPart = false;
                        NewLocationItem = null;
                        isVariant = false;
                        SelectedVariant = null;
                        Note = null;
                        IsDowntime = false;
                        AllowDowntime = false;
                        attendPlace = null;

                        RaisePropertyChanged(() => Task);
                        RaisePropertyChanged(() => ApproveNeeded);
                        RaisePropertyChanged(() => ApproveBy);
                        RaisePropertyChanged(() => DefinedPart);
                        RaisePropertyChanged(() => CanUseVariant);
                        RaisePropertyChanged(() => IsUndefPart);
                        RaisePropertyChanged(() => ShowSerialNo);
                        RaisePropertyChanged(() => ShowLocation);
                        RaisePropertyChanged(() => ShowNewLocation);
                        RaisePropertyChanged(() => ShowCatQuantity);
                        RaisePropertyChanged(() => Note);
                        RaisePropertyChanged(() => IsDowntime);
                        RaisePropertyChanged(() => AllowDowntime);
                        RaisePropertyChanged(() => AttendConfirmed);
                        RaisePropertyChanged(() => AttendText);
                        RaisePropertyChanged(() => AttendNeeded);
                        RaisePropertyChanged(() => IsReady);
                        
                        // Called only after the reset, so the caller sees the form already
                        // cleared.
                        successed();
                    }
                    else
                    {
                        failed(result.Message);
                    }
                }
                catch (Exception e)
                {
                    CoreUtils.HandleException(e, failed);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            IsBusy = true;
            start();
        }


        /// <summary>
        /// Clears the per-task selections before the server call, so nothing from a previous task
        /// survives while the new info is loading: neither a confirmed attendance nor the cached
        /// serial numbers of another part. variantList is cleared here too, so CanUseVariant
        /// stays false until the new variants arrive.
        /// </summary>
        private void LoadTaskInfo(string taskId)
        {
            SelectedVariant = null;
            DefinedPart = null;
            SerialNo = null;
            locationItem = null;
            NewLocationItem = null;
            attendPlace = null;
            AttendConfirmed = false;
            serialNoList.Clear();
            variantList.Clear();

            Action load = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();

                    // The reply is one element whose attributes carry the task's flags.
                    // AttributeAsInt, AttributeAsBool and AttributeAsString read them by name.
                    var taskInfo = await Service.GetTaskExtInfo(taskId);
                    
                    var stockTaskFlag = taskInfo.AttributeAsInt("StockTaskFlag");
                    isCatQuantity = taskInfo.AttributeAsBool("IsCatQuantity");
                    IsUndefPart = taskInfo.AttributeAsBool("IsUndefPart");
                    
                    // isCatQuantity and IsUndefPart are already stored when the task is rejected.
                    // The thrown message reaches HandleException, and the remaining flags keep
                    // their earlier values.
                    if (stockTaskFlag == 1 && !isCatQuantity && !IsUndefPart) // incoming without catalog quantiy
                    {
                        Task = null;
                        RaisePropertyChanged(() => Task);
                        throw new Exception(CoreUtils.LocalizedStrings.WithoutCatQtyFlag);
                    }

                    isStockTask = stockTaskFlag != 0;
                    IsStockIn = stockTaskFlag == 1;
                    isStockMove = stockTaskFlag == 2;
                    isStockOut = stockTaskFlag == 3;
                    hasSerialNo = taskInfo.AttributeAsBool("HasSerialNo");
                    canChangeLocation = taskInfo.AttributeAsBool("ChangeLocation");
                    ApproveNeeded = taskInfo.AttributeAsBool("ApproveStart");
                    isVariant = taskInfo.AttributeAsBool("IsVariant");
                    partCatID = taskInfo.AttributeAsString("PartCatID");
                    // Used only to fetch variants below; the task itself is identified by taskId.
                    var cirPartId = taskInfo.AttributeAsString("PartCirID");
                    AllowDowntime = taskInfo.AttributeAsBool("AllowDowntime");

                    var attPlaceId = taskInfo.AttributeAsString("AttPlaceID");
                    // With an empty AttPlaceID, attendPlace stays null from the reset above, so
                    // AttendNeeded is false and IsReady ignores attendance.
                    if (!string.IsNullOrEmpty(attPlaceId))
                    {
                        attendPlace = new Item(attPlaceId, taskInfo.AttributeAsString("AttPlaceName")); ;
                    }

                    // Variants load in the same busy period, so CanUseVariant is notified only
                    // after the list is complete.
                    if (isVariant)
                    {
                        var xItems = await Service.GetVariantList(cirPartId);
                        foreach (XElement xVar in xItems)
                        {
                            var item = new VariantItem(xVar);
                            variantList.Add(item);
                        }
                    }

                    // Notifications are raised once, after every flag and the variant list are
                    // set, so bound controls never see half-loaded task info.
                    RaisePropertyChanged(() => Task);
                    RaisePropertyChanged(() => ApproveNeeded);
                    RaisePropertyChanged(() => ApproveBy);
                    RaisePropertyChanged(() => DefinedPart);
                    RaisePropertyChanged(() => CanUseVariant);
                    RaisePropertyChanged(() => IsUndefPart);
                    RaisePropertyChanged(() => ShowSerialNo);
                    RaisePropertyChanged(() => ShowLocation);
                    RaisePropertyChanged(() => ShowNewLocation);
                    RaisePropertyChanged(() => ShowCatQuantity);
                    RaisePropertyChanged(() => IsDowntime);
                    RaisePropertyChanged(() => AllowDowntime);
                    RaisePropertyChanged(() => AttendConfirmed);
                    RaisePropertyChanged(() => AttendText);
                    RaisePropertyChanged(() => AttendNeeded);
                    RaisePropertyChanged(() => IsReady);
                }
                catch (Exception e)
                {
                    HandleException(e, false);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            IsBusy = true;
            load();
        }
        
        #region Value pickers

        /// <summary>
        /// Returns the current value for a picker name, and null for names it doesn't know.
        /// "Approval" and "Attendance" return a prompt made of a localized text followed by the
        /// names to scan, not a stored value.
        /// </summary>
        public object GetValue(string valueName)
        {
            if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Note;
            }
            else
            if (string.Compare(valueName, "CatQty", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return DefinedPart.Quantity;
            }
            else
            if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return CoreUtils.LocalizedStrings.PersonNfcNeeded + string.Join(", ", Task.ApprovingPersonList.Select(p => p.Name));
            }
            else
            if (string.Compare(valueName, "SerialNo", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return SerialNo;
            }
            else
            if (string.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return CoreUtils.LocalizedStrings.LocationNfcNeeded + attendPlace.Name;
            }
            else
            if (string.Compare(valueName, "TaskID", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Task?.ID;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns success for unknown names and for every branch that accepts its input.
        /// Rejections return false with a localized message and leave state unchanged.
        /// </summary>
        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, "Note", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Note = (string)value;
                RaisePropertyChanged(() => Note);
            }
            else
            if (string.Compare(valueName, "CatQty", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Dots become the current culture's decimal separator, so "2.5" parses in a comma
                // culture. Example: with "," as separator, "2.5" becomes "2,5", which parses to
                // 2.5. Zero is accepted, while negatives and unparsable text are rejected as NaN.
                var text = (string)value;
                text = text.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                double quantity;
                if (!double.TryParse(text, out quantity) || quantity < 0)
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NaN);
                }
                else
                {
                    DefinedPart.Quantity = quantity;
                    RaisePropertyChanged(() => DefinedPart);
                }
            }
            else
            if (string.Compare(valueName, "Task", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // LoadTaskInfo runs asynchronously, so success is returned before the task info
                // has arrived.
                Task = (TaskItem)value;
                LoadTaskInfo(Task.ID);
            }
            else
            if (string.Compare(valueName, "Approval", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The scanned code must equal an approving person's BarCode exactly. The first
                // match is stored on the task item itself, which makes Approved true.
                var code = (string)value;
                var approvingPerson = Task.ApprovingPersonList.FirstOrDefault(p => p.BarCode == code);

                if (approvingPerson == null)
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongPersonCode);
                else
                {
                    Task.ApprovedBy = approvingPerson;
                    RaisePropertyChanged(() => Approved);
                    RaisePropertyChanged(() => ApproveBy);
                }
            }
            else
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A new variant changes CatID, so the cached serials, the chosen serial and the
                // source location are dropped. They no longer belong to that catalog item.
                SelectedVariant = value as VariantItem;
                serialNoList.Clear();
                SerialNo = null;
                LocationItem = null;
                RaisePropertyChanged(() => SelectedVariant);
                RaisePropertyChanged(() => SerialNo);
                RaisePropertyChanged(() => ShowSerialNo);
                RaisePropertyChanged(() => ShowLocation);
                RaisePropertyChanged(() => ShowNewLocation);
            }
            else
            if (string.Compare(valueName, "DefinedPart", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A new defined part changes CatID and drops the serials. Its
                // LocationItemFromFilter, when present, becomes the source location, and otherwise
                // the source location is cleared.
                DefinedPart = value as DefinedPartEntity;
                serialNoList.Clear();
                SerialNo = null;
                RaisePropertyChanged(() => DefinedPart);
                RaisePropertyChanged(() => SerialNo);
                RaisePropertyChanged(() => ShowSerialNo);
                RaisePropertyChanged(() => ShowLocation);
                RaisePropertyChanged(() => ShowNewLocation);
                if (DefinedPart.LocationItemFromFilter != null)
                {
                    LocationItem = DefinedPart.LocationItemFromFilter;
                }
                else
                {
                    LocationItem = null;
                }
            }
            else
            if (string.Compare(valueName, "SerialNo", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SerialNo = (string)value;
                RaisePropertyChanged(() => SerialNo);
            }
            else
            if (string.Compare(valueName, "SerialNoList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The picked item's ID becomes the serial number. CheckLocation gets the same
                // 0/1/2 action type as the source-location load, and its callback, when invoked,
                // replaces LocationItem.
                SerialNo = (value as Item).ID;
                CoreUtils.CheckLocation(CatID, LocationItem, SerialNo, false, IsStockIn ? 0 : isStockOut ? 1 : 2, 
                    (loc) =>
                    {
                        LocationItem = loc;
                    });
                RaisePropertyChanged(() => SerialNo);
            }
            else
            if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Assigned through the property, which raises the change notification itself.
                LocationItem = value as LocationItem;
            }
            else
            if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                NewLocationItem = value as LocationItem;
                RaisePropertyChanged(() => NewLocationItem);
            }
            else
            if (string.Compare(valueName, "Attendance", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The scanned code is passed through CoreUtils.CheckGuid and compared with the
                // place's ID. A match confirms attendance, which can make IsReady true.
                var code = (string)value;
                if (attendPlace.ID != CoreUtils.CheckGuid(code))
                {
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongLocationCode);
                }
                else
                {
                    AttendConfirmed = true;
                    RaisePropertyChanged(() => AttendConfirmed);
                    RaisePropertyChanged(() => AttendText);
                    RaisePropertyChanged(() => IsReady);
                }
            }            
            
            return new ValuePickerResult(true, "");
        }

        /// <summary>
        /// Scanned codes are matched only against lists already loaded by LoadLocationList, so a
        /// code scanned before that load gives WrongCode. For any other name, done is not invoked.
        /// </summary>
        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
            if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                var item = newLocationList.FirstOrDefault(i => i.ID == CoreUtils.CheckGuid(code));
                if (item == null)
                {
                    done(new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongCode));
                }
                else
                {
                    NewLocationItem = item;
                    RaisePropertyChanged(() => NewLocationItem);
                    done(new ValuePickerResult(true, ""));
                }
            }
            else
            if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                var item = locationList.FirstOrDefault(i => i.ID == CoreUtils.CheckGuid(code));
                if (item == null)
                {
                    done(new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongCode));
                }
                else
                {
                    LocationItem = item;
                    done(new ValuePickerResult(true, ""));
                }
            }
        }

        /// <summary>
        /// Returns the live lists rather than copies, so items added by a later load appear in the
        /// same instance the view holds.
        /// </summary>
        public System.Collections.IList GetItemsSource(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return variantList;
            }
            else
            if (string.Compare(valueName, "SerialNoList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return serialNoList;
            }
            else
            if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return newLocationList;
            }
            else
            if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return locationList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Variants are shown by LongName and every other list by Name. Unknown names get an empty
        /// path.
        /// </summary>
        public string GetDisplayMemberPath(string valueName)
        {
            if (string.Compare(valueName, "VariantList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "LongName";
            }
            else
            if (string.Compare(valueName, "SerialNoList", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else
            if (string.Compare(valueName, "NewLocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else
            if (string.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "Name";
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
} 
