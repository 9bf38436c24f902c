/*
 * After device boot, initializes the MvvmCross setup so core services are available, then
 * schedules background notification polling again.
 */
using Android.Content;

namespace Lantano.Maintenance.Droid
{
    [BroadcastReceiver(Enabled = true)]
    [Android.App.IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    public class BootBroadcast : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            MvvmCross.Droid.Platform.MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized();
            BackgroundService.SetAlarm(context);
        }
    }
}
