// Stands in for Mono.Android's Android.Views and Android.Views.InputMethods: views as plain objects (id, visibility,
// enabled, tag, events, child lists), the layout inflater that builds views from Resources/layout/*.xml, context menus.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public enum Keycode { Back = 4, Enter = 66 }

    [Flags]
    public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, AdjustPan = 0x20 }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        public View(Context context) { Context = context; }

        /// <summary>Reads android:id, android:visibility and android:enabled.</summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs == null)
                return;
            var id = attrs.GetAttributeValue(AndroidNs, "id");
            if (id != null && id.StartsWith("@android:id/"))
                Id = Android.Resource.Id.Find(id.Substring(12));
            else if (id != null && id.Contains("/"))
                Id = Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", null) is int n && n != 0 ? n : NoId;
            switch (attrs.GetAttributeValue(AndroidNs, "visibility"))
            {
                case "gone": Visibility = ViewStates.Gone; break;
                case "invisible": Visibility = ViewStates.Invisible; break;
            }
            if (attrs.GetAttributeValue(AndroidNs, "enabled") == "false")
                Enabled = false;
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public Resources Resources => Context?.Resources ?? AndroidPlatform.Resources;

        /// <summary>
        /// WindowToken is always null in this stub, while on Android a view attached to a window
        /// returns that window's token.
        /// </summary>
        public IBinder WindowToken => null;

        /// <summary>Set by Activity.RegisterForContextMenu.</summary>
        public Activity ContextMenuActivity { get; internal set; }

        /// <summary>
        /// These positions, sizes and paddings are fixed at 0 in this stub, whereas Android reports
        /// the values from the last measure and layout pass.
        /// </summary>
        public int Top => 0;
        public int ScrollY => 0;
        public int Height => 0;
        public int MeasuredWidth => 0;
        public int MeasuredHeight => 0;
        public int PaddingLeft => 0;
        public int PaddingTop => 0;
        public int PaddingRight => 0;
        public int PaddingBottom => 0;
        public bool IsInEditMode => false;

        public event EventHandler Click;

        public event EventHandler<KeyEventArgs> KeyPress;

        /// <summary>A tap: runs the click handlers when enabled. True when one ran.</summary>
        public virtual bool PerformClick()
        {
            // A disabled view gives false here without running the handlers, while Android's
            // performClick calls the click listener whatever the enabled state.
            if (!Enabled || Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A long press: the context menu of the activity registered for it.</summary>
        public bool PerformLongClick()
        {
            if (!Enabled)
                return false;
            if (ContextMenuActivity == null)
                return false;
            var menu = new ContextMenu(ContextMenuActivity, this);
            ContextMenuActivity.OnCreateContextMenu(menu, this, null);
            if (menu.Items.Count > 0)
                menu.Show();
            return true;
        }

        /// <summary>A key on the soft keyboard: key-down then key-up to the KeyPress handlers. True when handled.</summary>
        public bool DispatchKey(Keycode keyCode)
        {
            bool handled = false;
            foreach (var action in new[] { KeyEventActions.Down, KeyEventActions.Up })
            {
                var e = new KeyEventArgs(true, keyCode, new KeyEvent(action, keyCode));
                KeyPress?.Invoke(this, e);
                handled |= KeyPress != null && e.Handled;
            }
            return handled;
        }

        public bool RequestFocus()
        {
            // Focus is always granted here and simply recorded on the activity, while Android
            // returns false for a view that is not focusable or not visible.
            if (Context is Activity a)
                a.CurrentFocus = this;
            return true;
        }

        public void ClearFocus()
        {
            if (Context is Activity a && a.CurrentFocus == this)
                a.CurrentFocus = null;
        }

        /// <summary>
        /// This stub always answers false, since its views never scroll.
        /// </summary>
        public bool CanScrollVertically(int direction) => false;

        /// <summary>
        /// Layout does nothing in this stub, so positions stay at 0.
        /// </summary>
        public void Layout(int l, int t, int r, int b) { }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>
        /// Android's default onMeasure sets the measured dimensions, but this stub's body is empty,
        /// so MeasuredWidth and MeasuredHeight stay 0.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// The flag is ignored here, since this stub never draws.
        /// </summary>
        public void SetWillNotDraw(bool willNotDraw) { }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        protected internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }
    }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected abstract void OnLayout(bool changed, int l, int t, int r, int b);

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child)
        {
            (child.Parent as ViewGroup)?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in children)
                c.Parent = null;
            children.Clear();
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        protected internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var c in children)
            {
                var found = c.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        /// <summary>
        /// Each call makes a new instance, and the touch slop is a fixed 8 here, while Android
        /// scales it by display density.
        /// </summary>
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();

        public int ScaledTouchSlop => 8;
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float y;

        public MotionEvent(MotionEventActions action, float y)
        {
            Action = action;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        /// <summary>
        /// The copy keeps only the action and Y, as this event holds nothing else.
        /// </summary>
        public static MotionEvent Obtain(MotionEvent other) => new MotionEvent(other.Action, other.y);

        public float GetY() => y;

        /// <summary>
        /// Recycle is a no-op in this stub.
        /// </summary>
        public void Recycle() { }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    public interface IContextMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface IContextMenuContextMenuInfo { }

    /// <summary>A context menu shown as a dialog: Items in order; Select runs the activity's OnContextItemSelected.</summary>
    public class ContextMenu : Dialog, IContextMenu
    {
        readonly Activity activity;

        internal ContextMenu(Activity activity, View view) : base(activity)
        {
            this.activity = activity;
            View = view;
        }

        public View View { get; }

        public List<IMenuItem> Items { get; } = new List<IMenuItem>();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title);
            Items.Add(item);
            return item;
        }

        public void Select(IMenuItem item)
        {
            Dismiss();
            activity.OnContextItemSelected(item);
        }

        class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int itemId, string title)
            {
                ItemId = itemId;
                TitleFormatted = title;
            }

            public int ItemId { get; }

            public string TitleFormatted { get; }
        }
    }

    /// <summary>Builds views from Resources/{layout|menu}/NAME.xml. Each element becomes the view type of that
    /// name (Android widgets and other registered views by short name, own classes by their [Register] name or full
    /// name); Factory, when set, is asked first for each element and may return null to leave it to CreateView.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static Dictionary<string, Type> viewTypes;
        static int assemblyCount;

        protected LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public IFactory Factory { get; set; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var res = Context.Resources;
            var path = Path.Combine(AndroidPlatform.ResourcesPath, res.GetResourceTypeName(resource), res.GetResourceEntryName(resource) + ".xml");
            var view = Build(XDocument.Load(path).Root, root, attachToRoot);
            if (root != null && attachToRoot && view != root)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Build(XElement e, ViewGroup parent, bool attach)
        {
            var name = e.Name.LocalName;
            if (name == "merge")
            {
                foreach (var c in e.Elements())
                    parent.AddView(Build(c, parent, true));
                return parent;
            }
            if (name == "include")
            {
                var layout = (string)e.Attribute("layout");
                var included = Inflate(Context.Resources.GetIdentifier(layout.Substring(layout.IndexOf('/') + 1), "layout", null), null, false);
                var id = e.Attributes().FirstOrDefault(a => a.Name.LocalName == "id")?.Value;
                if (id != null)
                    included.Id = Context.Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", null);
                return included;
            }
            var attrs = new XmlAttributeSet(e);
            var view = Factory?.OnCreateView(name, Context, attrs) ?? CreateView(name, null, attrs);
            if (view is ViewGroup g)
                foreach (var c in e.Elements())
                {
                    var child = Build(c, g, true);
                    if (child != g)
                        g.AddView(child);
                }
            return view;
        }

        /// <summary>The view for one element, made with its (Context, IAttributeSet) constructor. Unknown names give a
        /// FrameLayout (with children) or a plain View.</summary>
        public View CreateView(string name, string prefix, IAttributeSet attrs)
        {
            var type = FindViewType(prefix + name);
            // An unknown element name falls back to a FrameLayout or a plain View here, while
            // Android's inflater throws InflateException.
            if (type == null)
                type = attrs is XmlAttributeSet x && x.HasChildren ? typeof(Android.Widget.FrameLayout) : typeof(View);
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(Context), typeof(IAttributeSet) });
            if (ctor != null)
                return (View)ctor.Invoke(new object[] { Context, attrs });
            return (View)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Context }, null);
        }

        static Type FindViewType(string name)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (viewTypes == null || assemblies.Length != assemblyCount)
            {
                assemblyCount = assemblies.Length;
                // Names match here whatever their case, while Android resolves view classes
                // case-sensitively.
                viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (var a in assemblies)
                {
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException x) { types = x.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types.Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
                    {
                        viewTypes[t.FullName] = t;
                        var register = t.GetCustomAttribute<RegisterAttribute>();
                        if (register != null)
                            viewTypes[register.Name] = t;
                        if (t.Namespace != null && (t.Namespace.StartsWith("Android.") || t.Namespace.StartsWith("MvvmCross.")))
                            viewTypes.TryAdd(t.Name, t);
                    }
                }
            }
            return viewTypes.TryGetValue(name, out var type) ? type : null;
        }

        public interface IFactory
        {
            View OnCreateView(string name, Context context, IAttributeSet attrs);
        }

        /// <summary>An element's attributes.</summary>
        class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly XAttribute[] attributes;

            public XmlAttributeSet(XElement e)
            {
                attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
                HasChildren = e.HasElements;
            }

            public bool HasChildren { get; }

            public string GetAttributeValue(string namespaceURI, string name) =>
                attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceURI == null || a.Name.NamespaceName == namespaceURI
                    || namespaceURI != "http://schemas.android.com/apk/res/android" && a.Name.NamespaceName != "http://schemas.android.com/apk/res/android"))?.Value;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>The device has no keyboard to show.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;

        public bool ShowSoftInput(View view, ShowFlags flags) => true;
    }
}
