// Replacement of MvvmCross 5's Android platform (MvvmCross.Droid.Platform, MvvmCross.Droid.Views,
// MvvmCross.Droid.FullFragging): setup run once per process, the view dispatcher that starts the activity of a view
// model, activities and fragments with a view model and a binding context, and the tabs activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;

namespace MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup
    {
        MvxApplication app;

        protected MvxAndroidSetup(Context applicationContext) { ApplicationContext = applicationContext; }

        public Context ApplicationContext { get; }

        protected abstract MvxApplication CreateApp();

        /// <summary>UI thread, view dispatcher, converters and target bindings, then the app's Initialize.</summary>
        public virtual void Initialize()
        {
            MvxMainThread.UiContext = AndroidPlatform.Ui;
            app = CreateApp();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxAndroidViewDispatcher(new[] { GetType().Assembly }));
            InitializeFirstChance();
            FillValueConverters(MvxValueConverterRegistry.Instance);
            FillTargetFactories(MvxTargetBindingFactoryRegistry.Instance);
            app.Initialize();
            InitializeLastChance();
        }

        protected virtual void InitializeFirstChance() { }

        protected virtual void InitializeLastChance() { }

        /// <summary>Every converter class of the app and core assemblies, by name less ValueConverter/Converter.</summary>
        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            foreach (var assembly in new[] { GetType().Assembly, app.GetType().Assembly }.Distinct())
                ((MvxValueConverterRegistry)registry).Fill(assembly);
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }
    }

    /// <summary>The app's class named Setup (an MvxAndroidSetup), made and initialized once per process.</summary>
    public sealed class MvxAndroidSetupSingleton
    {
        static MvxAndroidSetupSingleton instance;
        readonly MvxAndroidSetup setup;
        bool initialized;

        MvxAndroidSetupSingleton(MvxAndroidSetup setup) { this.setup = setup; }

        /// <summary>For the device: a restart of the phone is a new process, so the next start makes and runs Setup anew.</summary>
        public static void Restart() => instance = null;

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            if (instance != null)
                return instance;
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null); } })
                .First(t => t.Name == "Setup" && typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
            return instance = new MvxAndroidSetupSingleton((MvxAndroidSetup)Activator.CreateInstance(type, applicationContext));
        }

        public void EnsureInitialized()
        {
            if (initialized)
                return;
            initialized = true;
            setup.Initialize();
        }
    }
}

namespace MvvmCross.Droid.Views
{
    /// <summary>Starts, on top, the activity whose base type has the view model type as generic argument; the
    /// request travels in the intent (extra MvxLaunchData).</summary>
    public class MvxAndroidViewDispatcher : IMvxViewDispatcher
    {
        internal const string ExtraKey = "MvxLaunchData";
        static readonly Dictionary<string, MvxViewModelRequest> requests = new Dictionary<string, MvxViewModelRequest>();
        static readonly Dictionary<string, IMvxViewModel> viewModels = new Dictionary<string, IMvxViewModel>();
        readonly Assembly[] viewAssemblies;

        public MvxAndroidViewDispatcher(Assembly[] viewAssemblies) { this.viewAssemblies = viewAssemblies; }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            var viewType = viewAssemblies.SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && ViewModelTypeOf(t) == request.ViewModelType)
                ?? throw new InvalidOperationException("No view for " + request.ViewModelType.Name);
            var key = Guid.NewGuid().ToString("N");
            requests[key] = request;
            Context from = (Context)AndroidPlatform.TopActivity ?? AndroidPlatform.Application;
            var intent = new Intent(from, viewType);
            intent.PutExtra(ExtraKey, key);
            from.StartActivity(intent);
            return true;
        }

        /// <summary>The generic argument of the first generic base type that is a view model type.</summary>
        internal static Type ViewModelTypeOf(Type viewType)
        {
            for (var t = viewType; t != null; t = t.BaseType)
                if (t.IsGenericType)
                {
                    var arg = t.GetGenericArguments().FirstOrDefault(a => typeof(IMvxViewModel).IsAssignableFrom(a) && !a.IsGenericParameter);
                    if (arg != null)
                        return arg;
                }
            return null;
        }

        /// <summary>The view model of the activity's intent: loaded once per request (Init, Start), kept for a
        /// recreated activity. An activity started without a request gets its view model type loaded plainly.</summary>
        internal static IMvxViewModel Load(Activity activity)
        {
            var key = activity.Intent?.GetStringExtra(ExtraKey);
            if (key != null && viewModels.TryGetValue(key, out var existing))
                return existing;
            MvxViewModelRequest request = null;
            if (key == null || !requests.TryGetValue(key, out request))
            {
                var type = ViewModelTypeOf(activity.GetType());
                if (type == null)
                    return null;
                request = new MvxViewModelRequest(type, null);
            }
            var viewModel = MvxViewModelLoader.LoadViewModel(request);
            if (key != null)
            {
                requests.Remove(key);
                viewModels[key] = viewModel;
            }
            return viewModel;
        }
    }

    public class MvxActivity : Activity, IMvxBindingContextOwner
    {
        IMvxViewModel viewModel;

        protected MvxActivity() { BindingContext = new MvxBindingContext(); }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() { }

        /// <summary>Runs setup once, then makes the view model from the intent (OnViewModelSet runs in here).</summary>
        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            base.OnCreate(bundle);
            ViewModel = MvxAndroidViewDispatcher.Load(this);
        }

        /// <summary>Inflates the layout with its bindings to the view model.</summary>
        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        protected override void OnDestroy()
        {
            BindingContext.ClearAllBindings();
            base.OnDestroy();
        }
    }

    public class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>The launcher: shows its layout (if any), runs setup, then the app start.</summary>
    public class MvxSplashScreenActivity : Activity
    {
        public const int NoContent = 0;
        readonly int resourceId;

        protected MvxSplashScreenActivity(int resourceId = NoContent) { this.resourceId = resourceId; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (resourceId != NoContent)
                SetContentView(resourceId);
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            TriggerFirstNavigate();
        }

        protected virtual void TriggerFirstNavigate() => Mvx.Resolve<IMvxAppStart>().Start();
    }
}

namespace MvvmCross.Droid.FullFragging.Fragments
{
    public class MvxFragment : Fragment, IMvxBindingContextOwner
    {
        public MvxFragment() { BindingContext = new MvxBindingContext(); }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() { }

        public override void OnDestroyView() => BindingContext.ClearAllBindings();
    }
}

namespace MvvmCross.Droid.FullFragging.Views
{
    using MvvmCross.Droid.FullFragging.Fragments;

    /// <summary>Hosts one fragment per tab in the view tabContentId of its layout; the first tab shows at start,
    /// OnTabChanged switches (a tab's fragment is made when first shown, then detached and attached, which creates its
    /// view again).</summary>
    public abstract class MvxTabsFragmentActivity : MvxActivity
    {
        readonly int layoutId;
        readonly int tabContentId;
        readonly List<TabInfo> tabs = new List<TabInfo>();

        protected MvxTabsFragmentActivity(int layoutId, int tabContentId)
        {
            this.layoutId = layoutId;
            this.tabContentId = tabContentId;
        }

        public IReadOnlyList<TabInfo> Tabs => tabs;

        public string CurrentTabTag { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(layoutId);
            AddTabs(savedInstanceState);
            if (tabs.Count > 0)
                OnTabChanged(tabs[0].Tag);
        }

        protected abstract void AddTabs(Bundle args);

        protected void AddTab<TFragment>(string tagAndSpecName, string tabName, Bundle args, IMvxViewModel viewModel) where TFragment : Fragment
            => tabs.Add(new TabInfo(tagAndSpecName, tabName, typeof(TFragment), viewModel));

        public virtual void OnTabChanged(string tag)
        {
            var next = tabs.First(t => t.Tag == tag);
            var transaction = FragmentManager.BeginTransaction();
            var current = tabs.FirstOrDefault(t => t.Tag == CurrentTabTag);
            if (current?.Fragment != null && current != next)
                transaction.Detach(current.Fragment);
            if (next.Fragment == null)
            {
                next.Fragment = (Fragment)Activator.CreateInstance(next.FragmentType);
                if (next.Fragment is MvxFragment mvx)
                    mvx.ViewModel = next.ViewModel;
                transaction.Add(tabContentId, next.Fragment, tag);
            }
            else if (current != next)
                transaction.Attach(next.Fragment);
            CurrentTabTag = tag;
            transaction.Commit();
        }

        public sealed class TabInfo
        {
            internal TabInfo(string tag, string title, Type fragmentType, IMvxViewModel viewModel)
            {
                Tag = tag;
                Title = title;
                FragmentType = fragmentType;
                ViewModel = viewModel;
            }

            public string Tag { get; }
            public string Title { get; }
            public Type FragmentType { get; }
            internal IMvxViewModel ViewModel { get; }
            public Fragment Fragment { get; internal set; }
        }
    }
}
