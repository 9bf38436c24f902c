/*
 * Editable record loaded from a service row. Times, node, subnode and note are edited directly,
 * while reason and classify-by are Item selections from lists filled by AddReason and
 * AddClassifyBy. A picker reads through GetValue, gets the lists through the explicit interface
 * members and writes through SetValue, which notifies every affected property and marks the record
 * Changed. Setting NodeId or SubnodeId also starts a background lookup that refreshes NodeName or
 * SubnodeName from the web service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Lantano.Maintenance.Core;

namespace Lantano.Maintenance.Core.Entities
{
    using MvvmCross.Platform;
    using Services;

    public class DowntimeDetailEntity : BaseEntity, IValuePickerSource, IListValuePickerSource
    {
        /// <summary>
        /// Resolved from the MvvmCross container in the constructor and used by the node and
        /// subnode name lookups.
        /// </summary>
        private readonly IMmsWebService service;
        private readonly List<Item> reasonList = new List<Item>();
        private readonly List<Item> classifyByList = new List<Item>();
        /// <summary>
        /// Row IDs that AddReason and AddClassifyBy use to preselect Reason and ClassifyBy. Later
        /// selections do not change them.
        /// </summary>
        private readonly string reasonId;
        private readonly string classifyById;

        public DowntimeDetailEntity(string id, XElement row)
        {
            ID = id;
            FromTime = row.AttributeAsDateTime("FromTime");
            TillTime = row.AttributeAsDateTime("TillTime");
            NodeId = row.AttributeAsString("NodeId");
            NodeName = row.AttributeAsString("NodeName");
            SubnodeId = row.AttributeAsString("SubnodeId");
            SubnodeName = row.AttributeAsString("SubnodeName");
            reasonId = row.AttributeAsString("ReasonId");
            classifyById = row.AttributeAsString("ClassifyById");
            Note = row.AttributeAsString("Note");

            service = Mvx.Resolve<IMmsWebService>();
        }

        public string ID { get; private set; }

        public DateTime FromTime { get; private set; }

        /// <summary>
        /// Two-digit day and month, four-digit year and 24-hour time. The text is recomputed on
        /// each read, so SetValue notifies it together with FromTime.
        /// </summary>
        public string FromTimeText => FromTime.ToString("dd.MM.yyyy HH:mm");

        public DateTime TillTime { get; private set; }

        public string TillTimeText => TillTime.ToString("dd.MM.yyyy HH:mm");

        public string NodeId { get; private set; }

        public string NodeName { get; private set; }

        public string SubnodeId { get; private set; }

        public string SubnodeName { get; private set; }

        public Item Reason { get; private set; }

        public Item ClassifyBy { get; private set; }

        public string Note { get; private set; }

        public bool Changed { get; private set; }

        public bool IsReady => FromTime != null && TillTime != null && NodeId != null;

        /// <summary>
        /// Selects the item only while Reason is still null and its ID equals the row's ReasonId.
        /// The first match wins, and later additions do not replace a selection.
        /// </summary>
        public void AddReason(Item item)
        {
            reasonList.Add(item);
            if (Reason == null && reasonId == item.ID)
                Reason = item;
        }

        public void AddClassifyBy(Item item)
        {
            classifyByList.Add(item);
            if (ClassifyBy == null && classifyById == item.ID)
                ClassifyBy = item;
        }

        /// <summary>
        /// Names are compared case-insensitively with nameof the properties. Times come back boxed
        /// as DateTime, while Reason, ClassifyBy and any unknown name give null.
        /// </summary>
        public object GetValue(string valueName)
        {
            if (string.Compare(valueName, nameof(FromTime), StringComparison.OrdinalIgnoreCase) == 0)
                return FromTime;
            if (string.Compare(valueName, nameof(TillTime), StringComparison.OrdinalIgnoreCase) == 0)
                return TillTime;
            if (string.Compare(valueName, nameof(Note), StringComparison.OrdinalIgnoreCase) == 0)
                return Note;
            if (string.Compare(valueName, nameof(NodeId), StringComparison.OrdinalIgnoreCase) == 0)
                return NodeId;
            if (string.Compare(valueName, nameof(SubnodeId), StringComparison.OrdinalIgnoreCase) == 0)
                return SubnodeId;
            return null;
        }

        /// <summary>
        /// Each branch writes the property and raises change events for it and for anything derived
        /// from it, and an unknown name still sets Changed and reports success. Times are unboxed
        /// and throw unless the value is a DateTime. Reason and ClassifyBy use 'as', so a non-Item
        /// value clears them.
        /// </summary>
        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (string.Compare(valueName, nameof(FromTime), StringComparison.OrdinalIgnoreCase) == 0)
            {
                FromTime = (DateTime)value;
                OnPropertyChanged(nameof(FromTime));
                OnPropertyChanged(nameof(FromTimeText));
            }
            else if (string.Compare(valueName, nameof(TillTime), StringComparison.OrdinalIgnoreCase) == 0)
            {
                TillTime = (DateTime)value;
                OnPropertyChanged(nameof(TillTime));
                OnPropertyChanged(nameof(TillTimeText));
            }
            else if (string.Compare(valueName, nameof(NodeId), StringComparison.OrdinalIgnoreCase) == 0)
            {
                // When the node really changes, the subnode ID and name are cleared. Choosing the
                // same node again keeps them, though their change events are raised in both cases.
                if (NodeId != (string)value)
                {
                    SubnodeId = SubnodeName = null;
                }
                NodeId = (string)value;
                OnPropertyChanged(nameof(NodeId));
                OnPropertyChanged(nameof(SubnodeId));
                OnPropertyChanged(nameof(SubnodeName));

                // Fire and forget; on failure NodeName is emptied, so the old node's name is not
                // shown for the new node, and the change event is still raised.
                async void GetNodePath()
                {
                    try
                    {
                        await service.CheckAccessibility();
                        // NodeId is read only after the accessibility check has completed, so a
                        // quick second change makes this lookup use the newer ID.
                        NodeName = await service.GetNodePath(NodeId, null);
                    }
                    catch (Exception ex)
                    {
                        NodeName = null;
                        CoreUtils.HandleException(ex, s => { });
                    }
                    OnPropertyChanged(nameof(NodeName));
                }

                // Runs synchronously up to the first await and then returns, so SetValue reports
                // success before NodeName is refreshed.
                GetNodePath();
            }
            else if (string.Compare(valueName, nameof(SubnodeId), StringComparison.OrdinalIgnoreCase) == 0)
            {
                SubnodeId = (string)value;
                OnPropertyChanged(nameof(SubnodeId));

                // Looks up the path for the current NodeId and SubnodeId. On failure the error
                // goes to HandleException with a no-op callback and SubnodeName keeps what it
                // held, and the change event is raised either way.
                async void GetSubnodePath()
                {
                    try
                    {
                        await service.CheckAccessibility();
                        SubnodeName = await service.GetNodePath(NodeId, SubnodeId);
                    }
                    catch (Exception ex)
                    {
                        CoreUtils.HandleException(ex, s => { });
                    }
                    OnPropertyChanged(nameof(SubnodeName));
                }

                GetSubnodePath();
            }
            else if (string.Compare(valueName, nameof(Reason), StringComparison.OrdinalIgnoreCase) == 0)
            {
                Reason = value as Item;
                OnPropertyChanged(nameof(Reason));
            }
            else if (string.Compare(valueName, nameof(ClassifyBy), StringComparison.OrdinalIgnoreCase) == 0)
            {
                ClassifyBy = value as Item;
                OnPropertyChanged(nameof(ClassifyBy));
            }
            else if (string.Compare(valueName, nameof(Note), StringComparison.OrdinalIgnoreCase) == 0)
            {
                Note = (string)value;
                OnPropertyChanged(nameof(Note));
            }
            Changed = true;
            OnPropertyChanged(nameof(Changed));
            return new ValuePickerResult(true, "");
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
        }

        #region IListValuePickerSource Members

        /// <summary>
        /// Returns the live backing lists, so items added later appear in the picker; other names
        /// give null.
        /// </summary>
        IList IListValuePickerSource.GetItemsSource(string valueName)
        {
            if (string.Compare(valueName, nameof(Reason), StringComparison.OrdinalIgnoreCase) == 0)
                return reasonList;
            if (string.Compare(valueName, nameof(ClassifyBy), StringComparison.OrdinalIgnoreCase) == 0)
                return classifyByList;
            return null;
        }

        /// <summary>
        /// Both lists display Item.Name, and other names get an empty path.
        /// </summary>
        string IListValuePickerSource.GetDisplayMemberPath(string valueName)
        {
            if (string.Compare(valueName, nameof(Reason), StringComparison.OrdinalIgnoreCase) == 0)
                return nameof(Item.Name);
            if (string.Compare(valueName, nameof(ClassifyBy), StringComparison.OrdinalIgnoreCase) == 0)
                return nameof(Item.Name);
            return string.Empty;
        }

        #endregion
    }
}
