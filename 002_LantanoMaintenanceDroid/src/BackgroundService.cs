/*
 * Schedules repeated polling for task notifications and posts one notification per returned task.
 * On API 26 and later, SetAlarm schedules a one-shot JobScheduler job that runs
 * JobBackgroundService. On older versions it sets a repeating AlarmManager broadcast to
 * AlarmReceiver, which starts AlarmBackgroundService. Both paths end in DoWork, which fetches the
 * list from the core layer and posts to the channel that CreateNotificationChannel registers.
 * SetAlarm returns early when a schedule already exists, so repeated calls do not stack, and
 * CancelAlarm removes whichever mechanism the platform version selects.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Lantano.Maintenance.Core;
using System;
using System.Threading.Tasks;

namespace Lantano.Maintenance.Droid
{
    internal class BackgroundService
    {
        /// <summary>
        /// Fixed job ID that SetAlarm and CancelAlarm both use to find, skip or cancel the same
        /// job.
        /// </summary>
        private static readonly int JobID = 7702;

        private static readonly string ChannelID = "mms_notification_channel";

        /// <summary>
        /// Vibration timings in milliseconds, alternating wait and vibrate: 0, 750, 500, 750. The
        /// channel and each notification both use them.
        /// </summary>
        private static readonly long[] VibrationPattern = new long[] { 0, 750, 500, 750 };

        /// <summary>
        /// One minute in milliseconds, the unit that JobInfo latencies and AlarmManager intervals
        /// take.
        /// </summary>
        private static readonly long OneMinute = 1 * 60 * 1000;

        public static void CreateNotificationChannel(Context context)
        {
            // Notification channels exist only from API 26; on older versions each notification
            // carries its own vibration and sound.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel notificationChannel = new(ChannelID, "MMS Notification", NotificationImportance.High)
                {
                    Description = "High Importance Notification Channel"
                };
                notificationChannel.EnableVibration(true);
                notificationChannel.SetVibrationPattern(VibrationPattern);
                Android.App.NotificationManager notificationManager = Android.App.NotificationManager.FromContext(context);
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }

        public static void SetAlarm(Context context)
        {
            // With notifications turned off in settings, nothing new is scheduled, and an existing
            // schedule is left as is.
            if (!Core.Settings.DoNotification)
            {
                return;
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                JobScheduler jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
                // A pending job with this ID means polling is already scheduled, and scheduling
                // again would replace it and restart its delay.
                if (jobScheduler.GetPendingJob(JobID) != null)
                {
                    DroidUtils.LogInfo("BackgroundService", "SetAlarm - Job already pending");
                    return;
                }

                Java.Lang.Class jobClass = Java.Lang.Class.FromType(typeof(JobBackgroundService));
                ComponentName component = new(context, jobClass);
                // The job runs between one and two minutes from now, only on a non-roaming
                // network, and only once. JobBackgroundService.OnDestroy calls SetAlarm again for
                // the next run.
                JobInfo.Builder builder = new JobInfo.Builder(JobID, component)
                    .SetMinimumLatency(OneMinute)
                    .SetOverrideDeadline(2 * OneMinute)
                    .SetRequiredNetworkType(NetworkType.NotRoaming);
                if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                {
                    // Estimated download and upload sizes in bytes; this API exists only from API
                    // 28.
                    builder.SetEstimatedNetworkBytes(900, 330);
                }
                jobScheduler.Schedule(builder.Build());
                DroidUtils.LogInfo("BackgroundService", "SetAlarm - Job scheduled");
            }
            else
            {
                Intent alarmIntent = new(context, typeof(AlarmReceiver));
                // NoCreate returns an existing matching PendingIntent or null without creating
                // one, so a non-null result means the alarm is already set.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, alarmIntent, PendingIntentFlags.NoCreate);
                if (pendingIntent != null)
                {
                    DroidUtils.LogInfo("BackgroundService", "SetAlarm - AlarmReceiver already exists");
                    return;
                }

                pendingIntent = PendingIntent.GetBroadcast(context, 0, alarmIntent, 0);
                ((AlarmManager)context.GetSystemService(Context.AlarmService)).SetRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + 5000, 2 * OneMinute, pendingIntent);
                DroidUtils.LogInfo("BackgroundService", "SetAlarm - AlarmReceiver started");
            }
        }

        public static void CancelAlarm(Context context)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                JobScheduler jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
                jobScheduler.Cancel(JobID);
                DroidUtils.LogInfo("BackgroundService", "CancelAlarm - Job canceled");
            }
            else
            {
                Intent alarmIntent = new(context, typeof(AlarmReceiver));
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, alarmIntent, PendingIntentFlags.NoCreate);
                if (pendingIntent != null)
                {
                    ((AlarmManager)context.GetSystemService(Context.AlarmService)).Cancel(pendingIntent);
                    // Cancelling the PendingIntent itself too makes the next NoCreate lookup in
                    // SetAlarm return null, so the alarm can be set again.
                    pendingIntent.Cancel();
                    DroidUtils.LogInfo("BackgroundService", "CancelAlarm - AlarmReceiver canceled");
                }
            }
        }

        public static async Task DoWork(Context context)
        {
            try
            {
                DroidUtils.LogInfo("BackgroundService", "DoWork STARTED");

                var list = await CoreUtils.GetNotifList();
                DroidUtils.LogInfo("BackgroundService", $"DoWork - Count = {list.Count}");

                // The first notification ID comes from uptime reduced below int.MaxValue so
                // Convert.ToInt32 cannot overflow. For example, an uptime of 5000 gives IDs 5000,
                // 5001 and so on for successive tasks.
                int id = Convert.ToInt32(SystemClock.ElapsedRealtime() % int.MaxValue);

                foreach (var task in list)
                {
                    DroidUtils.LogInfo("BackgroundService", "DoWork - ID = " + task.ID + ", DocNo = " + task.DocNo + ", TaskTime = " + task.DeadlineOrStartTime);

                    // Notification on tap
                    Intent notifAct = new(context, typeof(NotifyActivity));
                    notifAct.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    notifAct.PutExtra("id", task.ID);

                    // Using the notification ID as request code gives each task a distinct
                    // PendingIntent instead of reusing one with another task's id extra.
                    PendingIntent notifPenIntent = PendingIntent.GetActivity(context, id, notifAct, 0);

                    NotificationCompat.BigTextStyle notifBigTextStyle = new();
                    notifBigTextStyle.BigText("Termín: " + task.DeadlineOrStartTime + System.Environment.NewLine + "Cesta: " + task.CirPath);

                    var notif = new NotificationCompat.Builder(context, ChannelID)
                        .SetContentIntent(notifPenIntent)
                        .SetSmallIcon(Resource.Drawable.ic_launcher)
                        .SetContentTitle("[" + task.DocNo + "] " + task.CirTask + " k zahájení")
                        .SetStyle(notifBigTextStyle)
                        .SetVibrate(VibrationPattern)
                        .SetAutoCancel(true)
                        .Build();

                    notif.Defaults |= NotificationDefaults.Sound;

                    NotificationManagerCompat mNotifyMgr = NotificationManagerCompat.From(context);
                    mNotifyMgr.Notify(id, notif);

                    // Each task gets the next ID, so notifications from one pass do not replace
                    // each other.
                    id++;
                }

                DroidUtils.LogInfo("BackgroundService", "DoWork DONE");
            }
            catch (Exception ex)
            {
                // Failures are only logged, and both callers still reach their finally blocks to
                // stop the service or finish the job.
                DroidUtils.LogError("BackgroundService", "DoWork - " + ex.Message);
            }
        }
    }
}
