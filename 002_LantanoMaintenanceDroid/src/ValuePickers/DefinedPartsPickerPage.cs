using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;

namespace Lantano.Maintenance.Droid.ValuePickers
{
    /// <summary>
    /// Edits the source's list of defined parts in place: Add picks a catalogue part, which the
    /// source adds; each row deletes its part or edits its serial number, location or quantity
    /// through this page as the source. Every change is reported by SetValue(ValueName, null).
    /// </summary>
    [Activity]
    public class DefinedPartsPickerPage : BaseActivity, IListValuePickerSource
    {
        /// <summary>
        /// Handed over through a static field, as an activity is started with its type only.
        /// </summary>
        static ListValuePickerParams tempParam;
        ListValuePickerParams param;
        IList<DefinedPartEntity> list;
        /// <summary>
        /// The part whose serial number, location or quantity is being picked.
        /// </summary>
        DefinedPartEntity editedItem;
        List<LocationItem> locationList;

        public static void PickValue(Context context, ListValuePickerParams param)
        {
            tempParam = param;
            context.StartActivity(typeof(DefinedPartsPickerPage));
        }

        public static void PickValue(Context context, IListValuePickerSource source, string valueName)
        {
            PickValue(context, new ListValuePickerParams(source, valueName));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            param = tempParam;
            if (param == null) { Finish(); return; }
            list = (IList<DefinedPartEntity>)((IListValuePickerSource)param.ValueSource).GetItemsSource(param.ValueName);
            SetContentView(Resource.Layout.PickDefinedParts);
            Title = Resources.GetString(Resource.String.picker_parts);

            FindViewById<Button>(Resource.Id.addButton).Click += (sender, args) =>
            {
                if (SingleClickHelper.Instance.IsSingleClick())
                    CatValuePickerPage.PickValue(this, new CatValuePickerParams(param.ValueSource, param.ValueName));
            };
        }

        /// <summary>
        /// The rows are made again on each return, so an added part shows.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            FindViewById<ListView>(Resource.Id.listView).Adapter = new DefinedPartsListAdapter(this, list);
        }

        public void DeleteItem(DefinedPartEntity item)
        {
            list.Remove(item);
            param.ValueSource.SetValue(param.ValueName, null);
            FindViewById<ListView>(Resource.Id.listView).Adapter = new DefinedPartsListAdapter(this, list);
        }

        public void EditItemSerNo(DefinedPartEntity item)
        {
            editedItem = item;
            TextValuePickerPage.PickValue(this, new ValuePickerParams(this, "SerialNo") { CaptionPart = Resources.GetString(Resource.String.SerialNoCaption) });
        }

        public void EditItemQty(DefinedPartEntity item)
        {
            editedItem = item;
            TextValuePickerPage.PickValue(this, new ValuePickerParams(this, "Quantity") { CaptionPart = Resources.GetString(Resource.String.QuantityCaption) });
        }

        public void EditItemLocation(DefinedPartEntity item)
        {
            editedItem = item;
            CoreUtils.LoadLocationList(5,
                lst =>
                {
                    locationList = lst;
                    ListValuePickerPage.PickValue(this, new ListValuePickerParams(this, "Location")
                    {
                        CaptionPart = Resources.GetString(Resource.String.LocationCaption),
                        UseNfc = true
                    });
                },
                s => DroidUtils.OpenDialog(this, s, () => { }), item.ID, item.SerialNo);
        }

        public object GetValue(string valueName)
        {
            if (String.Compare(valueName, "SerialNo", StringComparison.OrdinalIgnoreCase) == 0)
                return editedItem.SerialNo;
            if (String.Compare(valueName, "Quantity", StringComparison.OrdinalIgnoreCase) == 0)
                return editedItem.Quantity;
            return null;
        }

        public ValuePickerResult SetValue(string valueName, object value)
        {
            if (String.Compare(valueName, "SerialNo", StringComparison.OrdinalIgnoreCase) == 0)
                editedItem.SerialNo = (string)value;
            else if (String.Compare(valueName, "Quantity", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Parsed as the part quantities elsewhere: '.' stands for the decimal separator, no negatives.
                if (!double.TryParse(((string)value).Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out double qty) || qty < 0)
                    return new ValuePickerResult(false, CoreUtils.LocalizedStrings.NaN);
                editedItem.Quantity = qty;
            }
            else if (String.Compare(valueName, "Location", StringComparison.OrdinalIgnoreCase) == 0)
                editedItem.LocationItem = (LocationItem)value;

            return param.ValueSource.SetValue(param.ValueName, null);
        }

        public void SetValueByCode(string valueName, string code, Action<ValuePickerResult> done)
        {
            // Location tags are matched against the loaded list by their normalised ID.
            var location = locationList.FirstOrDefault(i => i.ID == CoreUtils.CheckGuid(code));
            done(location == null ? new ValuePickerResult(false, CoreUtils.LocalizedStrings.WrongCode) : SetValue(valueName, location));
        }

        public IList GetItemsSource(string valueName)
        {
            return locationList;
        }

        public string GetDisplayMemberPath(string valueName)
        {
            return "Name";
        }
    }
}
