// Replacement of MvvmCross 5's binding engine (MvvmCross.Binding[.BindingContext|.Bindings.Target|.Binders]) as the
// Android part uses it: binding contexts, MvxBind text ("Text Name; Visibility IsLoading, Converter=Visibility"),
// dotted source paths, converters by name (with the Color plugin's RGB converter), target bindings (TwoWay for text and
// checks), fluent binding sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platform.Converters;

namespace MvvmCross.Platform.Converters
{
    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }
}

namespace MvvmCross.Binding
{
    public enum MvxBindingMode { Default, TwoWay, OneWay, OneTime, OneWayToSource }
}

namespace MvvmCross.Binding.Binders
{
    /// <summary>Converters by name. "Visibility" and "InvertedVisibility" (the Visibility plugin's) are built in:
    /// a true value (true, non-null, non-empty text, non-zero number) gives Visible, else Gone.</summary>
    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        readonly Dictionary<string, IMvxValueConverter> converters = new Dictionary<string, IMvxValueConverter>();

        public static MvxValueConverterRegistry Instance { get; } = new MvxValueConverterRegistry();

        MvxValueConverterRegistry()
        {
            AddOrOverwrite("Visibility", new VisibilityConverter(false));
            AddOrOverwrite("InvertedVisibility", new VisibilityConverter(true));
            AddOrOverwrite("RGB", new RgbConverter());
        }

        public void AddOrOverwrite(string name, IMvxValueConverter converter) => converters[name] = converter;

        /// <summary>Registers each converter class of the assembly under its name less ValueConverter/Converter.</summary>
        public void Fill(Assembly assembly)
        {
            foreach (var t in assembly.GetTypes().Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var name = t.Name.EndsWith("ValueConverter") ? t.Name.Substring(0, t.Name.Length - 14)
                    : t.Name.EndsWith("Converter") ? t.Name.Substring(0, t.Name.Length - 9) : t.Name;
                AddOrOverwrite(name, (IMvxValueConverter)Activator.CreateInstance(t));
            }
        }

        /// <summary>
        /// A name with no registered converter throws KeyNotFoundException in this stub.
        /// MvvmCross's registry instead returns null and only traces a warning. So an unknown
        /// converter name fails here when the MvxBind text is parsed or WithConversion is called,
        /// rather than the binding going ahead without a converter.
        /// </summary>
        public IMvxValueConverter Find(string name) =>
            converters.TryGetValue(name, out var c) ? c : throw new KeyNotFoundException("No value converter named " + name);

        internal static bool IsTrue(object value) => value switch
        {
            null => false,
            bool b => b,
            string s => s.Length > 0,
            IConvertible c when value.GetType().IsPrimitive || value is decimal => c.ToDouble(CultureInfo.InvariantCulture) != 0,
            _ => true,
        };

        sealed class VisibilityConverter : IMvxValueConverter
        {
            readonly bool inverted;

            public VisibilityConverter(bool inverted) { this.inverted = inverted; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                IsTrue(value) != inverted ? ViewStates.Visible : ViewStates.Gone;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        /// <summary>The Color plugin's RGB converter: colour text "#RRGGBB" to an Android colour (none without text).</summary>
        sealed class RgbConverter : IMvxValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (string.IsNullOrEmpty(value as string))
                    return default(Android.Graphics.Color);
                int rgb = System.Convert.ToInt32(((string)value).TrimStart('#'), 16);
                return Android.Graphics.Color.Argb(255, rgb >> 16 & 0xFF, rgb >> 8 & 0xFF, rgb & 0xFF);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        /// <summary>The view changed the value (two-way bindings).</summary>
        event EventHandler<object> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target) { Target = target; }

        protected object Target { get; private set; }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<object> ValueChanged;

        public abstract void SetValue(object value);

        protected void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, newValue);

        public virtual void Dispose() => Target = null;
    }

    /// <summary>A property of the view set by reflection; "Text" and "Checked" also report the user's changes.</summary>
    sealed class MvxPropertyTargetBinding : MvxTargetBinding
    {
        readonly PropertyInfo property;
        readonly MvxBindingMode mode;

        public MvxPropertyTargetBinding(object target, PropertyInfo property) : base(target)
        {
            this.property = property;
            mode = MvxBindingMode.OneWay;
            if (target is CompoundButton check && property.Name == "Checked")
            {
                check.CheckedChange += (s, e) => FireValueChanged(e.IsChecked);
                mode = MvxBindingMode.TwoWay;
            }
            else if (target is TextView text && property.Name == "Text")
            {
                text.AfterTextChanged += (s, e) => FireValueChanged(text.Text);
                mode = MvxBindingMode.TwoWay;
            }
        }

        public override Type TargetType => property.PropertyType;

        public override MvxBindingMode DefaultMode => mode;

        public override void SetValue(object value)
        {
            if (Target == null)
                return;
            value = MvxBinding.ChangeType(value, property.PropertyType);
            if (!Equals(property.GetValue(Target), value))
                property.SetValue(Target, value);
        }
    }

    /// <summary>An event of the view (Click, LongClick ...) that runs the bound ICommand; CanExecute drives Enabled.</summary>
    sealed class MvxEventCommandTargetBinding : MvxTargetBinding
    {
        ICommand command;

        public MvxEventCommandTargetBinding(object target, EventInfo e) : base(target)
        {
            var handler = Expression.Lambda(e.EventHandlerType, Expression.Call(Expression.Constant(this), GetType().GetMethod(nameof(Raise), BindingFlags.NonPublic | BindingFlags.Instance)),
                e.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType))).Compile();
            e.AddEventHandler(target, handler);
        }

        void Raise()
        {
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }

        public override Type TargetType => typeof(ICommand);

        public override void SetValue(object value)
        {
            if (command != null)
                command.CanExecuteChanged -= CanExecuteChanged;
            command = value as ICommand;
            if (command != null)
                command.CanExecuteChanged += CanExecuteChanged;
            CanExecuteChanged(null, EventArgs.Empty);
        }

        void CanExecuteChanged(object sender, EventArgs e)
        {
            if (Target is View view && command != null)
                view.Enabled = command.CanExecute(null);
        }
    }

    /// <summary>"Visible"/"Hidden" take a bool; "DrawableId" an image resource id.</summary>
    sealed class MvxActionTargetBinding : MvxTargetBinding
    {
        readonly Type type;
        readonly Action<object> set;

        public MvxActionTargetBinding(object target, Type type, Action<object> set) : base(target)
        {
            this.type = type;
            this.set = set;
        }

        public override Type TargetType => type;

        public override void SetValue(object value)
        {
            if (Target != null)
                set(value);
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator) where TView : class;
    }

    /// <summary>Makes the target side of a binding: custom factories first (by name and view type), then the
    /// built-in names, then a same-named property of the view, then a same-named event (runs a command).</summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        readonly List<(string Name, Type View, Func<object, IMvxTargetBinding> Create)> custom = new List<(string, Type, Func<object, IMvxTargetBinding>)>();

        public static MvxTargetBindingFactoryRegistry Instance { get; } = new MvxTargetBindingFactoryRegistry();

        MvxTargetBindingFactoryRegistry() { }

        public void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator) where TView : class =>
            custom.Add((customName, typeof(TView), v => creator((TView)v)));

        public IMvxTargetBinding CreateBinding(object target, string name)
        {
            var factory = custom.LastOrDefault(c => c.Name == name && c.View.IsInstanceOfType(target));
            if (factory.Create != null)
                return factory.Create(target);
            var view = target as View;
            switch (name)
            {
                case "Visible" when view != null:
                    return new MvxActionTargetBinding(target, typeof(bool), v => view.Visibility = MvxValueConverterRegistry.IsTrue(v) ? ViewStates.Visible : ViewStates.Gone);
                case "Hidden" when view != null:
                    return new MvxActionTargetBinding(target, typeof(bool), v => view.Visibility = MvxValueConverterRegistry.IsTrue(v) ? ViewStates.Gone : ViewStates.Visible);
                case "DrawableId" when target is ImageView image:
                    return new MvxActionTargetBinding(target, typeof(int), v => image.SetImageResource(v == null ? 0 : Convert.ToInt32(v)));
            }
            var property = target.GetType().GetProperties().Where(p => p.Name == name && p.CanWrite).OrderBy(p => p.DeclaringType == target.GetType() ? 0 : 1).FirstOrDefault();
            if (property != null)
                return new MvxPropertyTargetBinding(target, property);
            // A name that matches no custom factory, built-in name, writable property or event
            // throws MissingMemberException out of the MvxBinding constructor. MvvmCross traces a
            // failed target binding and carries on instead, so a wrong target name stops the
            // binding being made in this stub.
            var e = target.GetType().GetEvent(name) ?? throw new MissingMemberException(target.GetType().Name, name);
            return new MvxEventCommandTargetBinding(target, e);
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void RegisterBinding(object target, IDisposable binding);
        void ClearAllBindings();
    }

    /// <summary>Holds bindings; each follows the DataContext.</summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        readonly List<(object Target, IDisposable Binding)> bindings = new List<(object, IDisposable)>();
        object dataContext;

        public MvxBindingContext() { }

        public MvxBindingContext(object dataContext) { this.dataContext = dataContext; }

        public object DataContext
        {
            get => dataContext;
            set
            {
                dataContext = value;
                foreach (var b in bindings.ToList())
                    (b.Binding as MvxBinding)?.SetSource(value);
            }
        }

        public void RegisterBinding(object target, IDisposable binding)
        {
            bindings.Add((target, binding));
            (binding as MvxBinding)?.SetSource(dataContext);
        }

        public void ClearAllBindings()
        {
            foreach (var b in bindings)
                b.Binding.Dispose();
            bindings.Clear();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner) where TOwner : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        readonly TOwner owner;
        readonly List<MvxBindingDescription> descriptions = new List<MvxBindingDescription>();

        internal MvxFluentBindingDescriptionSet(TOwner owner) { this.owner = owner; }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(target);
            descriptions.Add(description.Description);
            return description;
        }

        public void Apply()
        {
            foreach (var d in descriptions)
                owner.BindingContext.RegisterBinding(d.Target, new MvxBinding(d));
            descriptions.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> where TTarget : class
    {
        internal MvxFluentBindingDescription(TTarget target) { Description = new MvxBindingDescription { Target = target }; }

        internal MvxBindingDescription Description { get; }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty) => For(MvxBinding.PathOf(targetProperty));

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            Description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty) => To(MvxBinding.PathOf(sourceProperty));

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePath)
        {
            Description.SourcePath = sourcePath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            Description.Converter = MvxValueConverterRegistry.Instance.Find(converterName);
            Description.ConverterParameter = converterParameter;
            return this;
        }
    }

    /// <summary>One binding: target view and property, source path, converter.</summary>
    public class MvxBindingDescription
    {
        public object Target { get; set; }
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        /// <summary>Parses MvxBind text: "Text Name; Visibility IsLoading, Converter=Visibility".</summary>
        public static IEnumerable<MvxBindingDescription> Parse(object target, string text)
        {
            // Splitting on ';' and ',' takes no account of quotes, so a ConverterParameter holding
            // a comma or semicolon is cut apart here. MvvmCross's binding parser keeps quoted text
            // whole.
            foreach (var part in text.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var items = part.Split(',').Select(p => p.Trim()).ToArray();
                var head = items[0].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var d = new MvxBindingDescription { Target = target, TargetName = head[0], SourcePath = head.Length > 1 ? head[1].Trim() : "" };
                foreach (var option in items.Skip(1))
                {
                    var kv = option.Split(new[] { '=' }, 2);
                    var value = kv.Length > 1 ? kv[1].Trim().Trim('\'', '"') : "";
                    // Only Converter and ConverterParameter are read here, and any other option is
                    // silently dropped. This includes Mode and FallbackValue, which MvvmCross's
                    // parser honours, so a binding in this stub always runs in its target's
                    // default mode.
                    switch (kv[0].Trim())
                    {
                        case "Converter": d.Converter = MvxValueConverterRegistry.Instance.Find(value); break;
                        case "ConverterParameter": d.ConverterParameter = value; break;
                    }
                }
                yield return d;
            }
        }

        /// <summary>The default target property of a view when a binding names none.</summary>
        internal static string DefaultTargetName(object target) => target switch
        {
            CompoundButton _ => "Checked",
            Button _ => "Click",
            TextView _ => "Text",
            ImageView _ => "DrawableId",
            _ => "ItemsSource",
        };
    }

    /// <summary>Follows the source path through INotifyPropertyChanged at each step, pushes the (converted) value to
    /// the target, and in TwoWay mode writes the view's changes back to the source.</summary>
    public sealed class MvxBinding : IDisposable
    {
        readonly MvxBindingDescription d;
        readonly string[] path;
        readonly IMvxTargetBinding target;
        readonly MvxBindingMode mode;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object source;
        bool pushing;

        public MvxBinding(MvxBindingDescription description)
        {
            d = description;
            path = string.IsNullOrEmpty(d.SourcePath) || d.SourcePath == "." ? new string[0] : d.SourcePath.Split('.');
            target = MvxTargetBindingFactoryRegistry.Instance.CreateBinding(d.Target, d.TargetName ?? MvxBindingDescription.DefaultTargetName(d.Target));
            mode = target.DefaultMode;
            if (mode == MvxBindingMode.TwoWay || mode == MvxBindingMode.OneWayToSource)
                target.ValueChanged += (s, value) => WriteBack(value);
        }

        public void SetSource(object dataContext)
        {
            source = dataContext;
            Subscribe();
            if (mode != MvxBindingMode.OneWayToSource)
                Push();
        }

        void Subscribe()
        {
            Unsubscribe();
            object level = source;
            for (int i = 0; i < path.Length && level != null; i++)
            {
                var name = path[i];
                if (level is INotifyPropertyChanged npc && mode != MvxBindingMode.OneTime)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        {
                            Subscribe();
                            Push();
                        }
                    };
                    npc.PropertyChanged += handler;
                    subscriptions.Add((npc, handler));
                }
                level = Read(level, name);
            }
        }

        void Unsubscribe()
        {
            foreach (var s in subscriptions)
                s.Source.PropertyChanged -= s.Handler;
            subscriptions.Clear();
        }

        /// <summary>
        /// Each path step is looked up as a plain public instance property name. An indexed step
        /// such as "Items[0]" therefore finds no property and reads as null, whereas MvvmCross
        /// source paths support indexers.
        /// </summary>
        static object Read(object obj, string name) => obj?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(obj);

        void Push()
        {
            object value = source;
            foreach (var name in path)
                value = Read(value, name);
            if (d.Converter != null)
                value = d.Converter.Convert(value, target.TargetType, d.ConverterParameter, CultureInfo.CurrentUICulture);
            pushing = true;
            try { target.SetValue(value); }
            finally { pushing = false; }
        }

        void WriteBack(object value)
        {
            if (pushing || path.Length == 0)
                return;
            object owner = source;
            foreach (var name in path.Take(path.Length - 1))
                owner = Read(owner, name);
            var property = owner?.GetType().GetProperty(path[path.Length - 1], BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                return;
            if (d.Converter != null)
                value = d.Converter.ConvertBack(value, property.PropertyType, d.ConverterParameter, CultureInfo.CurrentUICulture);
            try { property.SetValue(owner, ChangeType(value, property.PropertyType)); }
            catch (FormatException) { }
            catch (OverflowException) { }
        }

        /// <summary>Text for strings, default for null value types, else Convert.ChangeType.</summary>
        internal static object ChangeType(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || (value is string s && s.Length == 0 && underlying != typeof(string) && type != underlying))
                return type.IsValueType && underlying == type ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (underlying.IsEnum)
                return value is string name ? Enum.Parse(underlying, name) : Enum.ToObject(underlying, value);
            return Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
        }

        /// <summary>"a.B.C" of x => x.B.C.</summary>
        internal static string PathOf(LambdaExpression e)
        {
            var names = new List<string>();
            var body = e.Body is UnaryExpression u ? u.Operand : e.Body;
            while (body is MemberExpression m)
            {
                names.Insert(0, m.Member.Name);
                body = m.Expression;
            }
            return string.Join(".", names);
        }

        public void Dispose()
        {
            Unsubscribe();
            target.Dispose();
        }
    }
}
