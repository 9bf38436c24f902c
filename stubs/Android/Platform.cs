// Stands in for the Android system itself (activity manager, looper, notification and job services, NFC and camera
// hardware): the single "platform" object the stand-in classes go through and the device program drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App.Job;
using Android.Content;
using Android.Content.Res;
using Android.Nfc;
using Android.OS;

namespace Android.App
{
    /// <summary>The UI thread's queue: await continuations, RunOnUiThread and platform work are posted here and run
    /// by whoever drives the device (RunPending / WaitIdle). async void handlers count as running operations.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly object gate = new object();
        int operations;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            lock (gate)
                Monitor.PulseAll(gate);
        }

        /// <summary>Nothing queued and no async void handler running.</summary>
        public bool IsIdle
        {
            get { lock (gate) return queue.Count == 0 && Volatile.Read(ref operations) <= 0; }
        }

        /// <summary>Runs the queued work on the calling thread, which becomes the UI thread. False when nothing ran.</summary>
        public bool RunPending()
        {
            var previous = Current;
            SetSynchronizationContext(this);
            bool ran = false;
            try
            {
                while (true)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (gate)
                    {
                        if (queue.Count == 0)
                            return ran;
                        item = queue.Dequeue();
                    }
                    ran = true;
                    item.d(item.state);
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        /// <summary>Runs queued work until the UI is idle or the timeout passes. True when idle.</summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                lock (gate)
                {
                    if (queue.Count > 0)
                        continue;
                    if (Volatile.Read(ref operations) <= 0)
                        return true;
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(gate, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
            }
        }
    }

    /// <summary>The Android system as the stand-in classes see it. The device sets the paths and the app's
    /// Resource type, calls Launch, then drives the UI thread and hands in user and hardware events.</summary>
    public static class AndroidPlatform
    {
        static Application application;
        static Resources resources;
        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        static int serviceStartId;

        /// <summary>The app's generated Resource class (nested Id, Layout, String ... classes of const ints).</summary>
        public static Type ResourceType { get; set; }

        /// <summary>The app's Resources folder (layout/, values/, menu/ ...).</summary>
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>External storage root (Download/ lives under it).</summary>
        public static string StoragePath { get; set; } = Path.Combine(Path.GetTempPath(), "android-storage");

        public static string PackageName { get; set; } = "lantano.maintenance.droid";

        public static int SdkInt { get; set; } = 28;

        public static string Language { get; set; } = "cs";

        public static bool NfcSupported { get; set; } = true;

        public static bool NfcEnabled { get; set; } = true;

        public static UiThread Ui { get; } = new UiThread();

        public static Application Application => application ??= new Application();

        public static Resources Resources => resources ??= new Resources();

        /// <summary>The activity stack, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities => activities;

        public static Activity TopActivity => activities.Count == 0 ? null : activities[activities.Count - 1];

        /// <summary>Dialogs showing, oldest first.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>Toast texts shown since the screen printer last cleared the list.</summary>
        public static List<string> Toasts { get; } = new List<string>();

        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        /// <summary>Intents no app activity handles (viewing a file, system settings).</summary>
        public static List<Intent> ExternalIntents { get; } = new List<Intent>();

        public static List<string> Log { get; } = new List<string>();

        public static Dictionary<int, JobInfo> Jobs { get; } = new Dictionary<int, JobInfo>();

        public static List<PendingIntent> Alarms { get; } = new List<PendingIntent>();

        internal static List<PendingIntent> PendingIntents { get; } = new List<PendingIntent>();

        /// <summary>The camera scan waiting for the user, if any.</summary>
        public static TaskCompletionSource<ZXing.Result> PendingScan { get; private set; }

        /// <summary>The activity that has NFC foreground dispatch on.</summary>
        public static Activity NfcForeground { get; internal set; }

        /// <summary>The last tag held to the phone (written tags keep what was written).</summary>
        public static Tag LastTag { get; private set; }

        internal static void Post(Action action) => Ui.Post(_ => action(), null);

        /// <summary>Starts the activity marked MainLauncher in the app assembly.</summary>
        public static void Launch(Assembly app)
        {
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(Application, launcher);
            intent.SetAction(Intent.ActionMain);
            StartActivity(Application, intent);
        }

        internal static void StartActivity(Context from, Intent intent)
        {
            var type = intent.Component?.Type;
            if (type == null)
            {
                ExternalIntents.Add(intent);
                return;
            }
            Post(() => Create(type, intent));
        }

        static void Create(Type type, Intent intent)
        {
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                foreach (var a in activities.ToList())
                    Destroy(a);
            var top = TopActivity;
            if (top != null && (intent.Flags & ActivityFlags.SingleTop) != 0 && top.GetType() == type)
            {
                NewIntent(top, intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            if (top != null && top.State == Activity.LifeState.Resumed)
                SetState(top, Activity.LifeState.Paused);
            activities.Add(activity);
            SetState(activity, Activity.LifeState.Resumed, null);
            if (top != null)
            {
                SetState(top, Activity.LifeState.Stopped);
                if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Destroy(top);
            }
        }

        /// <summary>Moves an activity forward or back through its lifecycle, calling each step on the way.</summary>
        static void SetState(Activity a, Activity.LifeState target, Bundle bundle = null)
        {
            while (a.State != target)
            {
                if (a.State < target)
                {
                    a.State++;
                    switch (a.State)
                    {
                        case Activity.LifeState.Created: a.OnCreate(bundle); break;
                        case Activity.LifeState.Started:
                            if (a.WasStopped)
                                a.OnRestart();
                            a.OnStart();
                            break;
                        case Activity.LifeState.Resumed:
                            a.OnResume();
                            foreach (var f in a.FragmentManager.Fragments.ToList())
                                f.OnResume();
                            break;
                    }
                }
                else
                {
                    var from = a.State--;
                    switch (from)
                    {
                        case Activity.LifeState.Resumed:
                            foreach (var f in a.FragmentManager.Fragments.ToList())
                                f.OnPause();
                            a.OnPause();
                            break;
                        case Activity.LifeState.Started:
                            a.OnStop();
                            a.WasStopped = true;
                            break;
                        case Activity.LifeState.Created:
                            a.OnDestroy();
                            Dialogs.RemoveAll(d => d.Context == a);
                            break;
                    }
                }
            }
        }

        static void NewIntent(Activity a, Intent intent)
        {
            bool resumed = a.State == Activity.LifeState.Resumed;
            if (resumed)
                SetState(a, Activity.LifeState.Started);
            a.Intent = intent;
            a.OnNewIntent(intent);
            if (resumed)
                SetState(a, Activity.LifeState.Resumed);
        }

        /// <summary>Takes the activity off the stack; the one below comes to the front.</summary>
        static void Destroy(Activity a)
        {
            int index = activities.IndexOf(a);
            if (index < 0)
                return;
            bool wasTop = index == activities.Count - 1;
            SetState(a, Activity.LifeState.None);
            activities.Remove(a);
            if (wasTop && TopActivity != null)
                SetState(TopActivity, Activity.LifeState.Resumed);
        }

        internal static void Finish(Activity a) => Post(() => Destroy(a));

        internal static void FinishAffinity(Activity a)
        {
            Post(() =>
            {
                // Bottom first, so none below comes back to the front on the way (Android resumes none of them).
                foreach (var below in activities.Take(activities.IndexOf(a) + 1).ToList())
                    Destroy(below);
            });
        }

        internal static void Recreate(Activity a)
        {
            Post(() =>
            {
                int index = activities.IndexOf(a);
                if (index < 0)
                    return;
                var state = a.State;
                SetState(a, Activity.LifeState.None);
                var fresh = (Activity)Activator.CreateInstance(a.GetType(), true);
                fresh.Intent = a.Intent;
                activities[index] = fresh;
                SetState(fresh, state, new Bundle());
            });
        }

        /// <summary>The back key: cancels a cancelable dialog, else goes to the front activity.</summary>
        public static void Back()
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Cancel();
                return;
            }
            TopActivity?.OnBackPressed();
        }

        internal static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            receivers.Add((receiver, filter, context));
            return null;
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver) => receivers.RemoveAll(r => r.Receiver == receiver);

        /// <summary>To the registered receivers whose filter has the action, and to the app's [BroadcastReceiver]
        /// classes named by the intent or whose [IntentFilter] has the action.</summary>
        public static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                foreach (var r in receivers.Where(r => r.Filter.Action == intent.Action).ToList())
                    r.Receiver.OnReceive(r.Context, intent);
                var types = intent.Component?.Type != null ? new[] { intent.Component.Type }
                    : ResourceType?.Assembly.GetTypes().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToArray()
                    ?? Array.Empty<Type>();
                foreach (var type in types.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)))
                    ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Application, intent);
            });
        }

        /// <summary>The phone has started.</summary>
        public static void Boot()
        {
            // A restart forgets scheduled jobs, alarms and pending intents.
            Jobs.Clear();
            Alarms.Clear();
            PendingIntents.Clear();
            SendBroadcast(new Intent("android.intent.action.BOOT_COMPLETED"));
        }

        internal static ComponentName StartService(Intent intent)
        {
            Post(() =>
            {
                var service = (Service)Activator.CreateInstance(intent.Component.Type, true);
                service.OnStartCommand(intent, 0, ++serviceStartId);
            });
            return intent.Component;
        }

        /// <summary>Runs every scheduled job (as its JobService) and fires every alarm once.</summary>
        public static void RunJobs()
        {
            Post(() =>
            {
                foreach (var job in Jobs.Values.ToList())
                {
                    Jobs.Remove(job.Id);
                    var service = (JobService)Activator.CreateInstance(job.Service.Type, true);
                    var parameters = new JobParameters(job);
                    if (!service.OnStartJob(parameters))
                        service.OnDestroy();
                }
                foreach (var alarm in Alarms.ToList())
                    alarm.Send();
            });
        }

        /// <summary>The user taps a notification.</summary>
        public static void TapNotification(int id)
        {
            var n = Notifications[id];
            if (n.AutoCancel)
                Notifications.Remove(id);
            n.ContentIntent?.Send();
        }

        internal static Task<ZXing.Result> Scan(Context context = null)
        {
            PendingScan?.TrySetResult(null);
            PendingScan = new TaskCompletionSource<ZXing.Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The scanner is an activity of its own: the activity that asked goes to the background until it closes.
            scanCaller = context as Activity;
            if (context is Activity caller && caller.State == Activity.LifeState.Resumed)
                Post(() => SetState(caller, Activity.LifeState.Stopped));
            return PendingScan.Task;
        }

        static Activity scanCaller;

        /// <summary>The camera reads a code; null text cancels the scan. The result reaches the app just before the
        /// scanner closes and the activity below comes back.</summary>
        public static void CompleteScan(string text)
        {
            var scan = PendingScan;
            PendingScan = null;
            if (scan == null)
                return;
            // The app takes the result on a pool thread and posts back: the UI counts as busy until that had its turn
            // and the scanner has closed (the activity below comes back).
            var caller = scanCaller;
            scanCaller = null;
            Ui.OperationStarted();
            scan.Task.ContinueWith(_ => { Thread.Sleep(50); Post(() => { if (caller?.State == Activity.LifeState.Stopped) SetState(caller, Activity.LifeState.Resumed); Ui.OperationCompleted(); }); });
            scan.TrySetResult(text == null ? null : new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
        }

        /// <summary>A tag with one text record is held to the phone: it goes, as Android dispatches it, to the
        /// activity with foreground dispatch on.</summary>
        public static void DeliverNfcTag(string text)
        {
            LastTag = new Tag(new NdefMessage(new[] { NdefRecord.CreateTextRecord(Language, text) }));
            var intent = new Intent(NfcAdapter.ActionNdefDiscovered);
            intent.SetType("text/plain");
            intent.PutExtra(NfcAdapter.ExtraTag, LastTag);
            var target = NfcForeground;
            if (target != null)
                Post(() => NewIntent(target, intent));
        }
    }
}
