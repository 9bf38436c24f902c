/*
 * JobScheduler entry point on API 26 and later. Each job initializes MvvmCross, runs the shared
 * notification work and reports itself finished. When the service is destroyed, it calls SetAlarm
 * to schedule the next job.
 */
using Android.App;
using Android.App.Job;
using Android.Content;

namespace Lantano.Maintenance.Droid
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE", Enabled = true)]
    internal class JobBackgroundService : JobService
    {
        public override bool OnStartJob(Android.App.Job.JobParameters? @params)
        {
            DroidUtils.LogInfo("JobBackgroundService", "OnStartJob begin");

            MvvmCross.Droid.Platform.MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            // The work continues after this method returns. Returning true tells the scheduler the
            // job stays active until JobFinished is called.
            new System.Action(async () =>
            {
                try
                {
                    await BackgroundService.DoWork(ApplicationContext);
                }
                finally
                {
                    // False asks for no retry; the next run comes from SetAlarm in OnDestroy.
                    JobFinished(@params, false);
                }
            }).Invoke();

            DroidUtils.LogInfo("JobBackgroundService", "OnStartJob end");
            return true;
        }

        public override void OnDestroy()
        {
            DroidUtils.LogInfo("JobBackgroundService", "OnDestroy begin");

            base.OnDestroy();
            BackgroundService.SetAlarm(ApplicationContext); // Restart service

            DroidUtils.LogInfo("JobBackgroundService", "OnDestroy end");
        }

        public override bool OnStopJob(Android.App.Job.JobParameters? @params)
        {
            DroidUtils.LogInfo("JobBackgroundService", "OnStopJob");

            // Returning false means the system does not reschedule a stopped job.
            return false;
        }

        public override void OnTaskRemoved(Intent? rootIntent)
        {
            DroidUtils.LogInfo("JobBackgroundService", "OnTaskRemoved");
            base.OnTaskRemoved(rootIntent);
        }
    }
}
