using Android.Content;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Services;

namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// MvvmCross start of the app: the core App, the Android services the core resolves, the
    /// texts, the TextColor binding, the theme and the notification channel. The app's value
    /// converters are registered by name from this assembly, as MvvmCross does.
    /// </summary>
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
            CoreUtils.LocalizedStrings = new LocalizedStrings(applicationContext);
            ThemeSelector.Init();
            BackgroundService.CreateNotificationChannel(applicationContext);
        }

        protected override MvxApplication CreateApp() => new Core.App();

        protected override void InitializeFirstChance()
        {
            Mvx.RegisterType<IDownloader, Downloader>();
            Mvx.RegisterType<IPlatformContext, PlatformContext>();
            base.InitializeFirstChance();
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<TextView>("TextColor", view => new TextViewTextColorTargetBinding(view));
            base.FillTargetFactories(registry);
        }
    }
}
