using Android.App;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.ViewModels;

namespace Lantano.Maintenance.Droid
{
    /// <summary>
    /// Target of a tap on a new-task notification: opens the detail of the task whose ID came as
    /// the "id" extra, then leaves the stack.
    /// </summary>
    [Activity(NoHistory = true)]
    public class NotifyActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(StartTaskDetailViewModel), new { id = Intent.GetStringExtra("id") }));
            Finish();
        }
    }
}
