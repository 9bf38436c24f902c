using Android.Content;
using Android.Views;
using MvvmCross.Binding.Droid.Views;
using System;

namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// Puts an adapter into a bound list that hands every row view, once bound, with its item to
    /// onItemView, so rows get handlers for their own item. The Adapter setter carries template and
    /// items over from the old adapter.
    /// </summary>
    internal static class AdapterReplacer
    {
        internal static void ReplaceAdapterOfMvxListView(MvxListView listView, Action<View, object> onItemView)
        {
            listView.Adapter = new RowAdapter(listView.Context, onItemView);
        }

        internal static void ReplaceAdapterOfMvxLinearLayout(MvxLinearLayout layout, Action<View, object> onItemView)
        {
            layout.Adapter = new RowAdapter(layout.Context, onItemView);
        }

        /// <summary>
        /// Row views are not reused, so a row's handlers never meet another item.
        /// </summary>
        class RowAdapter : MvxAdapterWithChangedEvent
        {
            readonly Action<View, object> onItemView;

            internal RowAdapter(Context context, Action<View, object> onItemView) : base(context)
            {
                this.onItemView = onItemView;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = base.GetView(position, null, parent);
                onItemView(view, GetRawItem(position));
                return view;
            }
        }
    }
}
