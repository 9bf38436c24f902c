/*
 * Represents one task row in a start list, parsed from XML, with selection and navigation support
 * for the view. Selecting is gated asynchronously by the owning StartTaskListViewModel, and
 * ShowCommand hands the task id and coaction flag to the supplied callback. CCPart and
 * ApprovingPersonList carry extra data attached after construction.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using MvvmCross.Core.ViewModels;

namespace Lantano.Maintenance.Core.Entities
{
    public class StartTaskEntity : BaseEntity
    {
        private bool showSelection;
        private bool isSelected;
        private Item ccPart;
        /// <summary>
        /// May be null; in that case requests to select the entity are ignored.
        /// </summary>
        private readonly ViewModels.StartTaskListViewModel model;
        /// <summary>
        /// Created empty; the constructor does not fill it.
        /// </summary>
        public List<Person> ApprovingPersonList { get; } = new List<Person>();

        public StartTaskEntity(XElement row, bool asCoaction, Action<string, bool> showViewModel, ViewModels.StartTaskListViewModel model)
        {
            this.model = model;
            var id = row.AttributeAsString("ID");
            this.ID = id;
            this.AsCoaction = asCoaction;
            this.DocNo = row.AttributeAsString("DocNo");
            this.Priority = row.AttributeAsInt("Priority");
            // A coaction row supplies its StartTime, any other row its Deadline, both kept as a
            // string in the same property.
            if (asCoaction)
            {
                this.DeadlineOrStartTime = row.AttributeAsDateTimeString("StartTime");
            }
            else
            {
                this.DeadlineOrStartTime = row.AttributeAsDateTimeString("Deadline");
            }
            this.TaskID = row.AttributeAsString("TaskID");
            this.CirPath = row.AttributeAsString("CirPath");
            this.CirTask = row.AttributeAsString("CirTask");
            this.WorkType = row.AttributeAsString("WorkType");
            this.Failure = row.AttributeAsInt("Failure");
            this.Quantity = row.AttributeAsInt("Quantity");
            var intCoaction = row.AttributeAsInt("Coaction");
            // 1 maps to HasCoaction, 2 to IsCoaction, and any other value to NoCoaction.
            if (intCoaction == 1)
            {
                this.Coaction = CoactionState.HasCoaction;
            }
            else if (intCoaction == 2)
            {
                this.Coaction = CoactionState.IsCoaction;
            }
            else
            {
                this.Coaction = CoactionState.NoCoaction;
            }
            
            this.Person = row.AttributeAsString("Who");
            this.ApproveNeeded = row.AttributeAsBool("ApproveStart");
            this.AttPlaceID = row.AttributeAsString("AttPlaceID");
            this.AttPlaceName = row.AttributeAsString("AttPlaceName");
            // The lambda captures the local id and the asCoaction parameter, so the command always
            // uses the constructor's values.
            this.ShowCommand = new MvxCommand(() => showViewModel(id, asCoaction));
        }

        public string ID { get; private set; }
        public bool AsCoaction { get; private set; }

        public string DocNo { get; private set; }
        public int Priority { get; private set; }
        public string DeadlineOrStartTime { get; private set; }

        public string CirPath { get; private set; }

        public string CirTask { get; private set; }

        public string WorkType { get; private set; }
        public int Failure { get; private set; }
        public CoactionState Coaction { get; private set; }

        public int Quantity { get; private set; }
        public string Person { get; private set; }
        public string TaskID { get; private set; }

        public string AttPlaceID { get; private set; }
        public string AttPlaceName { get; private set; }
        public bool ApproveNeeded { get; private set; }

        public bool CCPartAsked { get; private set; }

        public Item CCPart
        {
            get { return this.ccPart; }
            // CCPartAsked turns true on any assignment, even null, which tells "asked but no part"
            // apart from "never asked".
            internal set
            {
                this.ccPart = value;
                this.CCPartAsked = true;
            }
        }

        public bool ShowSelection
        {
            get { return this.showSelection; }
            set
            {
                this.showSelection = value;
                this.OnPropertyChanged(nameof(ShowSelection));
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Selecting is not immediate: the field changes only after the view model
                // approves, and the getter keeps returning false meanwhile.
                if (value)
                {
                    if (this.model == null)
                    {
                        return;
                    }

                    async void selectIfAllowed()
                    {
                        if (await this.model.CanSelectEntity(this))
                        {
                            this.isSelected = true;
                        }
                        // Raised whether or not selection was allowed, so a bound control that
                        // toggled on its own is brought back in line with the field.
                        OnPropertyChanged(nameof(IsSelected));
                    }

                    // Started without awaiting, so the setter returns before the check completes.
                    selectIfAllowed();

                }
                else
                {
                    // Deselecting needs no approval and takes effect at once.
                    this.isSelected = false;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }


        public System.Windows.Input.ICommand ShowCommand { get; private set; }

    }
}
