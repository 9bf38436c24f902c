using Android.Content;

namespace Lantano.Maintenance.Droid
{
    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // A broadcast can start the process with no activity, so MvvmCross must be
                // initialized before the service uses core code.
                MvvmCross.Droid.Platform.MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized();

                // Start service in receiver to avoid stopping the background service by the OS after 1 minute
                Intent serviceIntent = new(context, typeof(AlarmBackgroundService));
                context.StartService(serviceIntent);
            }
            catch (System.Exception ex)
            {
                // A failure is only logged, so one broken alarm does not crash the receiver.
                DroidUtils.LogError("AlarmReceiver", ex.Message);
            }
        }
    }
}
