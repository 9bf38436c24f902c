/*
 * Runs one pass of the shared notification work for each start command and then stops itself.
 * Starts that arrive while a pass is running are skipped, and OnDestroy clears the flag for the
 * next start.
 */
using Android.App;
using Android.OS;

namespace Lantano.Maintenance.Droid
{
    [Service]
    public class AlarmBackgroundService : Service
    {
        private bool isRunning;

        public override StartCommandResult OnStartCommand(Android.Content.Intent? intent, StartCommandFlags flags, int startId)
        {
            if (!isRunning)
            {
                isRunning = true;
                // The async lambda returns at its first await, so this method returns without
                // waiting for the work.
                new System.Action(async () =>
                {
                    try
                    {
                        await BackgroundService.DoWork(ApplicationContext);
                    }
                    finally
                    {
                        StopSelf();
                    }
                }).Invoke();
            }

            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Android.Content.Intent? intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            isRunning = false;
        }
    }
}
