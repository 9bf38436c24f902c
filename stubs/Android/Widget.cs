// Stands in for Mono.Android's Android.Widget: text views, buttons, checks, images, layouts, list views with
// adapters (all rows made at once, no recycling), auto-complete and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        string text = "";

        public TextView(Context context) : base(context) { }

        /// <summary>Reads android:text and android:hint.</summary>
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            text = Resources.ResolveText(attrs?.GetAttributeValue(AndroidNs, "text")) ?? "";
            Hint = Resources.ResolveText(attrs?.GetAttributeValue(AndroidNs, "hint"));
        }

        /// <summary>Setting it runs the AfterTextChanged handlers, as a TextWatcher sees any change.</summary>
        public string Text
        {
            get => text;
            set
            {
                value ??= "";
                if (value == text)
                    return;
                text = value;
                // Handlers run here only when the text really changes, whereas Android's setText
                // notifies TextWatchers even when the new text is the same.
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }

        public Color? TextColor { get; private set; }

        public IMovementMethod MovementMethod { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public Drawable CompoundDrawableTop { get; private set; }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetTextColor(Color color) => TextColor = color;

        /// <summary>
        /// Only the top drawable is kept in this stub; the left, right and bottom ones are dropped.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => CompoundDrawableTop = top;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Threshold { get; set; } = 2;

        public IListAdapter Adapter { get; set; }

        public bool IsPopupShowing { get; private set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>
        /// No popup is drawn here; the call only sets IsPopupShowing.
        /// </summary>
        public void ShowDropDown() => IsPopupShowing = true;

        public void DismissDropDown() => IsPopupShowing = false;

        /// <summary>The user picks a suggestion: its text goes into the field, the popup closes, ItemClick runs.</summary>
        public void PerformCompletion(int position)
        {
            var row = Adapter.GetView(position, null, null);
            Text = (row as TextView)?.Text ?? Text;
            DismissDropDown();
            // The event's Parent is null here, while on Android it is the adapter view that raised
            // the click.
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, row, position, Adapter.GetItemId(position)));
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            isChecked = attrs?.GetAttributeValue("http://schemas.android.com/apk/res/android", "checked") == "true";
        }

        /// <summary>A change runs the CheckedChange handlers.</summary>
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (value == isChecked)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A tap toggles the check, then runs the click handlers.</summary>
        public override bool PerformClick()
        {
            // When enabled, this stub returns true even with no click handler, while Android's
            // CompoundButton returns whether a listener handled the click.
            if (!Enabled)
                return false;
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Drawable { get; private set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : new Drawable(resId);
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Progress { get; set; }
    }

    /// <summary>Month is 0-based, as in Android.</summary>
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Year { get; private set; } = DateTime.Today.Year;

        public int Month { get; private set; } = DateTime.Today.Month - 1;

        public int DayOfMonth { get; private set; } = DateTime.Today.Day;

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }

        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// OnLayout has an empty body, so this layout never positions its children.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { }

        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }

        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        protected BaseAdapter() { }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>List views showing this adapter make their rows again.</summary>
        internal event EventHandler Changed;

        public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Each row is the layout textViewResourceId (a TextView) showing the item's text.</summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly List<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            this.context = context;
            resource = textViewResourceId;
            this.objects = objects.ToList();
        }

        public override int Count => objects.Count;

        public override Java.Lang.Object GetItem(int position) => objects[position] as Java.Lang.Object;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            // A row that is neither a TextView nor has one as its first child is returned with its
            // text unset, where Android's ArrayAdapter throws IllegalStateException.
            var text = view as TextView ?? (view as ViewGroup)?.GetChildAt(0) as TextView;
            if (text != null)
                text.Text = objects[position]?.ToString();
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context) { }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// The first visible position is always 0 in this stub.
        /// </summary>
        public int FirstVisiblePosition => 0;
    }

    /// <summary>Holds one row view per adapter item, made again whenever the adapter is set or notifies a change.</summary>
    public class ListView : AbsListView
    {
        IListAdapter adapter;

        public ListView(Context context) : base(context) { }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter oldBase)
                    oldBase.Changed -= OnDataSetChanged;
                adapter = value;
                if (adapter is BaseAdapter newBase)
                    newBase.Changed += OnDataSetChanged;
                MakeRows();
            }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        void OnDataSetChanged(object sender, EventArgs e) => MakeRows();

        void MakeRows()
        {
            RemoveAllViews();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, null, this);
                if (row != null)
                    AddView(row);
            }
        }

        /// <summary>The user taps row position.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        Toast(string text) { Text = text; }

        public string Text { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetString(resId));

        /// <summary>
        /// No toast appears here; its text is only added to AndroidPlatform.Toasts.
        /// </summary>
        public void Show() => AndroidPlatform.Toasts.Add(Text);
    }
}
