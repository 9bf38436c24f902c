/*
 * A list adapter that shows each element of a non-generic IList as one row inflated from the
 * SimpleListItem layout, filling its txtName view. The row text comes from the property named by
 * displayMemberPath, read by reflection, or from ToString when no path is given. GetView reuses
 * recycled rows when Android offers them, and Count reads the list live, so changes to the list
 * need a data-set-changed notification.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections;
using System.Collections.Generic;

namespace Lantano.Maintenance.Droid
{
    public class SimpleListAdapter : BaseAdapter 
    {
        readonly Context context;
        readonly IList list;
        readonly string displayMemberPath;

        public SimpleListAdapter(Context context, IList items, string displayMemberPath)
        {
            this.context = context;
            this.list = items;
            this.displayMemberPath = displayMemberPath;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                // The row is inflated without a parent, so layout parameters on the row layout's
                // root are not applied.
                view = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.SimpleListItem, null);
            }
            object item = list[position];
            if (item != null)
            {
                TextView txtName = (TextView)view.FindViewById(Resource.Id.txtName);
                if (txtName != null)
                {
                    if (string.IsNullOrEmpty(displayMemberPath))
                    {
                        txtName.Text = item.ToString();
                    }
                    else 
                    {
                        // displayMemberPath must name a public instance property on every item's
                        // runtime type, because GetProperty returns null otherwise and this line
                        // then throws. A null property value shows as an empty string.
                        object value = item.GetType().GetProperty(displayMemberPath).GetValue(item);
                        txtName.Text = value != null ? value.ToString() : "";
                    }
                }                
            }
            return view;
        }

        public override int Count => list.Count;

        /// <summary>
        /// Items are not exposed as Java objects, so callers have to look items up in their own
        /// list by position.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;
        
    }
}
