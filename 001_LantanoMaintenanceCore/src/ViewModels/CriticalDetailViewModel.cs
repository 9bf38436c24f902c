/*
 * Loads one critical record by the id given to Init, together with the machine, shift and
 * error-type pick lists, and sends edits of it back through the service. Init must run before
 * Refresh or SaveCritical, because both of them use the stored id. Refresh builds a
 * CriticalDetailEntity from the detail row and then adds the three lists to it. The shift list is
 * requested with the entity's machine and shift id, so the detail has to be loaded before it.
 * SaveCritical calls the caller's callback only when ChangeCritical completes without an
 * exception.
 */
namespace Lantano.Maintenance.Core.ViewModels
{
    using MvvmCross.Core.ViewModels;
    using Messages;
    using System;
    using Lantano.Maintenance.Core.Entities;

    public class CriticalDetailViewModel : BaseViewModel
    {
        private string id;

        public void Init(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Only a new refresh loads anything; when isNew is false it returns at once, leaves Item
        /// unchanged and raises no notification.
        /// </summary>
        public override void Refresh(bool isNew)
        {
            if (!isNew)
            {
                return;
            }

            // The async lambda is typed as Action, so getData() returns at its first await and
            // Refresh finishes before the data arrives. Its own catch is where load errors are
            // handled, and its finally clears IsLoading on success and on failure alike.
            Action getData = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();

                    var row = await this.Service.GetCriticalDetail(id);
                    this.Item = new CriticalDetailEntity(id, row);

                    var machinesList = await this.Service.GetMachineList();

                    foreach (var machineRow in machinesList)
                    {
                        Item machine = new Item(machineRow);
                        this.Item.AddMachine(machine);
                    }

                    //Shift
                    var shiftList = await this.Service.GetShiftList(this.Item.Machine?.ID, this.Item.ShiftId);

                    foreach (var shiftRow in shiftList)
                    {
                        Item shift = new Item(shiftRow);
                        this.Item.AddShift(shift);
                    }

                    //ErrorType        
                    var errorList = await this.Service.GetErrorTypeList();

                    foreach (var errorTypeRow in errorList)
                    {
                        Item errorType = new Item(errorTypeRow);
                        this.Item.AddErrorType(errorType);
                    }

                    this.RaisePropertyChanged(() => this.Item);
                }
                catch (Exception e)
                {
                    this.HandleException(e, isNew);
                }
                finally
                {
                    this.IsLoading = false;
                }
            };

            this.IsLoading = true;
            getData();
        }

        public CriticalDetailEntity Item { get; private set; }

        /// <summary>
        /// The successed callback runs only after ChangeCritical completes. On an exception it is
        /// skipped, HandleException receives false as its second argument, and finally still clears
        /// IsBusy.
        /// </summary>
        public void SaveCritical(Action successed)
        {
            Action sendData = async () =>
            {
                try
                {
                    await this.Service.CheckAccessibility();

                    await this.Service.ChangeCritical(id, this.Item.Machine?.ID, this.Item.Shift?.ID, this.Item.ErrorTime, this.Item.ErrorType.ID, this.Item.Comment);

                    successed();
                }
                catch (Exception e)
                {
                    this.HandleException(e, false);
                }
                finally
                {
                    this.IsBusy = false;
                }
            };

            this.IsBusy = true;
            sendData();
        }
    }
}
