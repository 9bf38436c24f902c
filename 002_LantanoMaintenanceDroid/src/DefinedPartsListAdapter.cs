/*
 * List adapter for a parts picker page, showing one row per entry in the list passed in. For each
 * row it inflates the row layout, binds the row's text and visibility to the part through an
 * MvvmCross binding set, and wires the row's image buttons to the page's delete and edit methods.
 * A binding owner is kept for each part in a dictionary, so later calls for the same part reuse it
 * after clearing its old bindings. Deleting a part drops its owner before the page is asked to
 * remove the part.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using Lantano.Maintenance.Core.Entities;
using Lantano.Maintenance.Droid.ValuePickers;

namespace Lantano.Maintenance.Droid
{
	public class DefinedPartsListAdapter : BaseAdapter
	{
		private readonly DefinedPartsPickerPage context;
		private readonly IList<DefinedPartEntity> list;
		/// <summary>
		/// One binding owner per part, keyed by the part object; an entry is removed only when that
		/// part's delete button is clicked.
		/// </summary>
		private readonly Dictionary<DefinedPartEntity, ItemBindingContextOwner> dcOwners;

		public DefinedPartsListAdapter(DefinedPartsPickerPage context, IList<DefinedPartEntity> items)
		{
			this.context = context;
			list = items;
			dcOwners = new Dictionary<DefinedPartEntity, ItemBindingContextOwner>();
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled row is bound to the item it showed before, so every row is inflated and
			// bound to its own item.
			View view = null;
			if (view == null)
			{
				var inflater = (LayoutInflater)context.GetSystemService("layout_inflater");
				view = inflater.Inflate(Resource.Layout.DefinedPartsPickerRow, null);

				var item = list[position];
				// A null entry still gets an inflated row, but with no bindings and no click
				// handlers.
				if (item != null)
				{
					ItemBindingContextOwner dcOwner;
					// A part seen before keeps its owner and data context; its old bindings are
					// cleared so that only the new row's views follow the part.
					if (!dcOwners.TryGetValue(item, out dcOwner))
					{
						dcOwner = new ItemBindingContextOwner();
						dcOwner.BindingContext.DataContext = item;
						dcOwners[item] = dcOwner;
					}
					else
						dcOwner.BindingContext.ClearAllBindings();

					var bindingSet = dcOwner.CreateBindingSet<ItemBindingContextOwner, DefinedPartEntity>();

					var txtName = view.FindViewById<TextView>(Resource.Id.txtName);
					if (txtName != null)
						bindingSet.Bind(txtName).To(dc => dc.Name);

					txtName = view.FindViewById<TextView>(Resource.Id.txtSerialNo);
					if (txtName != null)
						bindingSet.Bind(txtName).To(dc => dc.SerialNo);

					txtName = view.FindViewById<TextView>(Resource.Id.txtLocation);
					if (txtName != null)
						bindingSet.Bind(txtName).To(dc => dc.LocationItem.Name);

					txtName = view.FindViewById<TextView>(Resource.Id.txtPartQty);
					if (txtName != null)
						bindingSet.Bind(txtName).To(dc => dc.QuantityWithUom);

					var block = view.FindViewById<TableLayout>(Resource.Id.tableRowSerialNo);
					if (block != null)
						bindingSet.Bind(block).For(p => p.Visibility).To(dc => dc.HasSerialNo).WithConversion("Visibility", "NormalNegated");

					block = view.FindViewById<TableLayout>(Resource.Id.tableRowLocation);
					if (block != null)
						bindingSet.Bind(block).For(p => p.Visibility).To(dc => dc.ShowLocation).WithConversion("Visibility", "NormalNegated");

					var btnClearSerialNo = view.FindViewById<ImageView>(Resource.Id.imgClearSerialNo);
					// These image lookups have no null check, so the row layout must contain each
					// of these views.
					bindingSet.Bind(btnClearSerialNo).For(p => p.Visibility).To(dc => dc.SerialNo).WithConversion("Visibility", "NotEmpty");
					var btnClearLocation = view.FindViewById<ImageView>(Resource.Id.imgClearLocation);
					bindingSet.Bind(btnClearLocation).For(p => p.Visibility).To(dc => dc.LocationItem).WithConversion("Visibility", "NotEmpty");
					var btnEditLocation = view.FindViewById<ImageView>(Resource.Id.imgEditLocation);
					bindingSet.Bind(btnEditLocation).For(p => p.Visibility).To(dc => dc.CanChangeLocation).WithConversion("Visibility", "NormalNegated");

					// None of the bindings declared above take effect until Apply.
					bindingSet.Apply();

					var btnDelete = view.FindViewById<ImageView>(Resource.Id.imgDelete);
					btnDelete.Click += (object sender, EventArgs args) =>
					{
						// The owner is dropped first, so a later row for this part gets a fresh
						// binding owner.
						dcOwners.Remove(item);
						context.DeleteItem(item);
					};

					var btnEditSerialNo = view.FindViewById<ImageView>(Resource.Id.imgEditSerialNo);
					btnEditSerialNo.Click += (object sender, EventArgs args) =>
					{
						context.EditItemSerNo(item);
					};

					// This reuses the view found above for the location edit button's visibility
					// binding.
					btnEditLocation.Click += (object sender, EventArgs args) =>
					{
						context.EditItemLocation(item);
					};

					var btnEditPartQty = view.FindViewById<ImageView>(Resource.Id.imgEditPartQty);
					btnEditPartQty.Click += (object sender, EventArgs args) =>
					{
						context.EditItemQty(item);
					};
				}
			}

			return view;
		}

		public override int Count => list.Count;

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		/// <summary>
		/// Row ids are positions, so a part's id shifts when an earlier part is deleted.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}
	}
}
