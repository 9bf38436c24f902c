// Replacement of MvvmCross 5's Android binding (MvvmCross.Binding.Droid.*): binding inflation (each layout element's
// local:MvxBind becomes bindings in the owner's context), the Android target binding base, and the bound list views
// and adapters (item templates from local:MvxItemTemplate, one bound row per item).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Binding.Droid.Target
{
    public abstract class MvxAndroidTargetBinding : MvxTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) : base(target) { }

        protected abstract void SetValueImpl(object target, object value);

        public override void SetValue(object value)
        {
            if (Target != null)
                SetValueImpl(Target, value);
        }
    }
}

namespace MvvmCross.Binding.Droid.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        /// <summary>Inflates the layout in the owner's context (its activity, or its fragment's activity) and binds
        /// every element's MvxBind to the owner's binding context.</summary>
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            Context context = owner as Activity ?? (owner as Fragment)?.Activity ?? (Context)AndroidPlatform.TopActivity ?? AndroidPlatform.Application;
            return MvxBindingInflater.Inflate(context, owner.BindingContext, resourceId, viewGroup);
        }
    }

    /// <summary>The layout inflater's factory hook: makes each element's view, then binds its MvxBind text.</summary>
    public sealed class MvxBindingInflater : LayoutInflater.IFactory
    {
        const string AppNs = "http://schemas.android.com/apk/res-auto";
        readonly LayoutInflater inflater;
        readonly IMvxBindingContext bindingContext;

        MvxBindingInflater(LayoutInflater inflater, IMvxBindingContext bindingContext)
        {
            this.inflater = inflater;
            this.bindingContext = bindingContext;
        }

        public static View Inflate(Context context, IMvxBindingContext bindingContext, int resourceId, ViewGroup viewGroup)
        {
            var inflater = LayoutInflater.From(context);
            inflater.Factory = new MvxBindingInflater(inflater, bindingContext);
            return inflater.Inflate(resourceId, viewGroup);
        }

        public View OnCreateView(string name, Context context, IAttributeSet attrs)
        {
            var view = inflater.CreateView(name, null, attrs);
            var bind = attrs.GetAttributeValue(AppNs, "MvxBind");
            if (!string.IsNullOrWhiteSpace(bind))
                foreach (var d in MvxBindingDescription.Parse(view, bind))
                    bindingContext.RegisterBinding(view, new MvxBinding(d));
            return view;
        }

        /// <summary>The layout id of local:MvxItemTemplate="@layout/name", or 0.</summary>
        internal static int ItemTemplateId(Context context, IAttributeSet attrs)
        {
            var value = attrs?.GetAttributeValue(AppNs, "MvxItemTemplate");
            return value == null ? 0 : context.Resources.GetIdentifier(value.Substring(value.IndexOf('/') + 1), "layout", null);
        }
    }
}

namespace MvvmCross.Binding.Droid.Views
{
    using MvvmCross.Binding.Droid.BindingContext;

    public interface IMvxAdapter : IListAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        object GetRawItem(int position);
    }

    public interface IMvxAdapterWithChangedEvent : IMvxAdapter
    {
        event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
    }

    /// <summary>Rows are the item template inflated and bound with the item as data context.</summary>
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        IEnumerable itemsSource;
        readonly List<IMvxBindingContext> rowContexts = new List<IMvxBindingContext>();

        public MvxAdapter(Context context) { Context = context; }

        public Context Context { get; }

        public int ItemTemplateId { get; set; }

        public virtual IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnItemsSourceCollectionChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnItemsSourceCollectionChanged;
                NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged(e);

        protected virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            foreach (var c in rowContexts)
                c.ClearAllBindings();
            rowContexts.Clear();
            NotifyDataSetChanged();
        }

        public override int Count => itemsSource?.Cast<object>().Count() ?? 0;

        public object GetRawItem(int position) => itemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override Java.Lang.Object GetItem(int position) => GetRawItem(position) as Java.Lang.Object;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent) =>
            GetBindableView(convertView, GetRawItem(position), parent, ItemTemplateId);

        /// <summary>
        /// Ignores convertView, so each call inflates and binds a new row, unlike MvvmCross, whose
        /// adapter reuses a recycled row view with the same template and only swaps its data
        /// context.
        /// </summary>
        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            var context = new MvxBindingContext(dataContext);
            rowContexts.Add(context);
            return MvxBindingInflater.Inflate(Context, context, templateId, null);
        }
    }

    public class MvxAdapterWithChangedEvent : MvxAdapter, IMvxAdapterWithChangedEvent
    {
        public MvxAdapterWithChangedEvent(Context context) : base(context) { }

        public event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;

        protected override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged(e);
            DataSetChanged?.Invoke(this, e);
        }
    }

    [Android.Runtime.Register("mvvmcross.binding.droid.views.MvxListView")]
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context)) { }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxBindingInflater.ItemTemplateId(context, attrs);
            Adapter = adapter;
            base.ItemClick += (s, e) =>
            {
                var item = Adapter?.GetRawItem(e.Position);
                if (ItemClick != null && ItemClick.CanExecute(item))
                    ItemClick.Execute(item);
            };
        }

        /// <summary>Setting an adapter carries the template and items over from the one before.</summary>
        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set
            {
                var existing = Adapter;
                if (existing == value)
                    return;
                if (existing != null && value != null)
                {
                    value.ItemTemplateId = existing.ItemTemplateId;
                    value.ItemsSource = existing.ItemsSource;
                }
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }

        public new ICommand ItemClick { get; set; }
    }

    /// <summary>Its children are the adapter's rows, made again whenever the items change.</summary>
    [Android.Runtime.Register("mvvmcross.binding.droid.views.MvxLinearLayout")]
    public class MvxLinearLayout : LinearLayout
    {
        IMvxAdapterWithChangedEvent adapter;

        public MvxLinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapterWithChangedEvent(context)) { }

        public MvxLinearLayout(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter) : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxBindingInflater.ItemTemplateId(context, attrs);
            Adapter = adapter;
        }

        /// <summary>Setting an adapter carries the template and items over from the one before.</summary>
        public IMvxAdapterWithChangedEvent Adapter
        {
            get => adapter;
            set
            {
                if (adapter == value)
                    return;
                if (adapter != null)
                    adapter.DataSetChanged -= OnDataSetChanged;
                var existing = adapter;
                adapter = value;
                if (adapter == null)
                    return;
                adapter.DataSetChanged += OnDataSetChanged;
                if (existing != null)
                {
                    adapter.ItemTemplateId = existing.ItemTemplateId;
                    adapter.ItemsSource = existing.ItemsSource;
                }
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }

        void OnDataSetChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RemoveAllViews();
            for (int i = 0; i < adapter.Count; i++)
                AddView(adapter.GetView(i, null, this));
        }
    }
}
