// Stands in for Mono.Android's Android.App and Android.App.Job: activities, fragments, dialogs, services,
// notifications, alarms and jobs. Lifecycle and system work go through AndroidPlatform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : Context
    {
        internal Application() { }

        public static Context Context => AndroidPlatform.Application;
    }

    public class Activity : Context
    {
        /// <summary>Created = stopped, Started = paused.</summary>
        public enum LifeState { None, Created, Started, Resumed, Stopped = Created, Paused = Started }

        protected Activity() { }

        public LifeState State { get; internal set; }

        /// <summary>Stopped at least once (OnRestart runs when it starts again).</summary>
        internal bool WasStopped { get; set; }

        public bool IsTaskRoot => AndroidPlatform.Activities.Count > 0 && AndroidPlatform.Activities[0] == this;

        public Intent Intent { get; set; }

        public string Title { get; set; }

        /// <summary>The view given to SetContentView (the screen).</summary>
        public View ContentView { get; private set; }

        public View CurrentFocus { get; internal set; }

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
        FragmentManager fragmentManager;

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }

        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view) => ContentView = view;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public void Finish()
        {
            AndroidPlatform.Finish(this);
        }

        public void FinishAffinity() => AndroidPlatform.FinishAffinity(this);

        public void Recreate() => AndroidPlatform.Recreate(this);

        /// <summary>Runs at once on the UI thread, else is queued there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (SynchronizationContext.Current == AndroidPlatform.Ui)
                action();
            else
                AndroidPlatform.Post(action);
        }

        /// <summary>A long press on the view opens this activity's context menu.</summary>
        public void RegisterForContextMenu(View view) => view.ContextMenuActivity = this;
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        internal int ContainerViewId { get; set; }

        public Android.Content.Res.Resources Resources => AndroidPlatform.Resources;

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume() { }

        public virtual void OnDestroyView() { }

        public virtual void OnPause() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>The user grants every permission.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Every permission comes back Granted in a posted callback, with no prompt, unlike
            // Android, which asks the user and can report Denied.
            AndroidPlatform.Post(() => OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()));
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(activity, this);
    }

    /// <summary>Add creates the fragment's view into the container at once (commit is immediate); Detach destroys
    /// the view and Attach creates it again.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly Activity activity;
        readonly FragmentManager manager;
        readonly List<Action> steps = new List<Action>();

        internal FragmentTransaction(Activity activity, FragmentManager manager)
        {
            this.activity = activity;
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            steps.Add(() =>
            {
                fragment.Activity = activity;
                fragment.Tag = tag;
                fragment.ContainerViewId = containerViewId;
                fragment.OnCreate(null);
                CreateView(fragment);
            });
            return this;
        }

        public FragmentTransaction Detach(Fragment fragment)
        {
            steps.Add(() =>
            {
                // Detach drops the fragment from the manager's list here; on Android a detached
                // fragment stays in its FragmentManager and keeps its state, and only its view is
                // destroyed.
                manager.Fragments.Remove(fragment);
                (fragment.View?.Parent as ViewGroup)?.RemoveView(fragment.View);
                fragment.View = null;
                fragment.OnDestroyView();
            });
            return this;
        }

        public FragmentTransaction Attach(Fragment fragment)
        {
            steps.Add(() => CreateView(fragment));
            return this;
        }

        void CreateView(Fragment fragment)
        {
            manager.Fragments.Add(fragment);
            var container = activity.FindViewById(fragment.ContainerViewId) as ViewGroup;
            fragment.View = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            if (fragment.View != null)
                container?.AddView(fragment.View);
            if (activity.State == Activity.LifeState.Resumed)
                fragment.OnResume();
        }

        /// <summary>
        /// Runs all steps at once and returns 0. Android schedules a commit to run later on the
        /// main thread and returns a negative number unless the transaction was added to the back
        /// stack.
        /// </summary>
        public int Commit()
        {
            foreach (var step in steps)
                step();
            return 0;
        }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Context = context; }

        public Context Context { get; }

        public string Title { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool IsShowing => AndroidPlatform.Dialogs.Contains(this);

        public event EventHandler DismissEvent;

        public void SetTitle(string title) => Title = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void Show()
        {
            if (!IsShowing)
                AndroidPlatform.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (AndroidPlatform.Dialogs.Remove(this))
                DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        readonly SortedDictionary<int, Button> buttons = new SortedDictionary<int, Button>();

        protected AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }

        /// <summary>The dialog's buttons, positive first.</summary>
        public IEnumerable<Button> Buttons => buttons.OrderByDescending(b => b.Key).Select(b => b.Value);

        public void SetMessage(string message) => Message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);

        /// <summary>A click runs the handler, then dismisses the dialog as Android does.</summary>
        void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs((int)which));
                Dismiss();
            };
            buttons[(int)which] = button;
        }

        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

        public class Builder
        {
            readonly Context context;

            public Builder(Context context) { this.context = context; }

            public AlertDialog Create() => new AlertDialog(context);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
            : base(context)
        {
            HourOfDay = hourOfDay;
            Minute = minute;
            SetButton("OK", (s, e) => callBack?.Invoke(this, new TimeSetEventArgs(HourOfDay, Minute)));
            // Button texts are fixed English strings and no time picker view is shown; Android's
            // dialog shows a picker with the platform's own labels.
            SetButton2("Cancel", null);
        }

        public int HourOfDay { get; private set; }

        public int Minute { get; private set; }

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            HourOfDay = hourOfDay;
            Minute = minuteOfHour;
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }

    public class DownloadManager : Java.Lang.Object
    {
        /// <summary>Files registered as downloaded (path).</summary>
        public static List<string> Completed { get; } = new List<string>();

        internal DownloadManager() { }

        /// <summary>
        /// Only the path is kept; title, MIME type, length and the notification flag are ignored.
        /// The returned id is the list's count, not an id that Android assigns.
        /// </summary>
        public long AddCompletedDownload(string title, string description, bool isMediaScannerScannable, string mimeType, string path, long length, bool showNotification)
        {
            Completed.Add(path);
            return Completed.Count;
        }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { None = 0 }

    public abstract class Service : Context
    {
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public virtual void OnTaskRemoved(Intent rootIntent) { }

        public void StopSelf() => AndroidPlatform.Post(OnDestroy);
    }

    public enum NotificationImportance { Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Importance is dropped, and EnableVibration and SetVibrationPattern below do nothing;
        /// Android keeps these settings on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }

        public void EnableVibration(bool vibration) { }

        public void SetVibrationPattern(long[] pattern) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        NotificationManager() { }

        public static NotificationManager FromContext(Context context) => new NotificationManager();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Channels.RemoveAll(c => c.Id == channel.Id);
            Channels.Add(channel);
        }
    }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4 }

    public class Notification : Java.Lang.Object
    {
        public NotificationDefaults Defaults { get; set; }

        public string ChannelId { get; internal set; }

        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }

    [Flags]
    public enum PendingIntentFlags { NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000 }

    /// <summary>Kept by the platform while alive; equal when kind, request code and component match.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Broadcast }

        readonly Kind kind;
        readonly int requestCode;

        PendingIntent(Kind kind, int requestCode, Intent intent)
        {
            this.kind = kind;
            this.requestCode = requestCode;
            Intent = intent;
        }

        public Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, requestCode, intent, flags);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, requestCode, intent, flags);

        static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Matches only kind, request code, component class and action. Android also compares
            // data, type and categories, so intents that differ only in those share one
            // PendingIntent here.
            var existing = AndroidPlatform.PendingIntents.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode
                && p.Intent.Component?.Type == intent.Component?.Type && p.Intent.Action == intent.Action);
            // UpdateCurrent and CancelCurrent are ignored, and an existing match is returned as
            // is; Android replaces its extras or cancels it and makes a new one.
            if (existing != null || (flags & PendingIntentFlags.NoCreate) != 0)
                return existing;
            var created = new PendingIntent(kind, requestCode, intent);
            AndroidPlatform.PendingIntents.Add(created);
            return created;
        }

        public void Cancel() => AndroidPlatform.PendingIntents.Remove(this);

        public void Send()
        {
            if (kind == Kind.Activity)
                AndroidPlatform.StartActivity(AndroidPlatform.Application, Intent);
            else
                AndroidPlatform.SendBroadcast(Intent);
        }
    }

    public enum AlarmType { ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager() { }

        /// <summary>
        /// Trigger time, interval and type are ignored, and the alarm only sits in the platform
        /// list. It never fires here, unlike Android's repeating alarms.
        /// </summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Cancel(operation);
            AndroidPlatform.Alarms.Add(operation);
        }

        public void Cancel(PendingIntent operation) => AndroidPlatform.Alarms.Remove(operation);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
    }
}

namespace Android.App.Job
{
    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        /// <summary>The job is done; the service is destroyed, and the job scheduled again when asked.</summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
            if (wantsReschedule)
                AndroidPlatform.Jobs[@params.Job.Id] = @params.Job;
            AndroidPlatform.Post(OnDestroy);
        }

        public override IBinder OnBind(Intent intent) => null;
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(JobInfo job) { Job = job; }

        internal JobInfo Job { get; }
    }

    public enum NetworkType { None = 0, Any = 1, Unmetered = 2, NotRoaming = 3 }

    public class JobInfo : Java.Lang.Object
    {
        JobInfo() { }

        public int Id { get; private set; }

        public ComponentName Service { get; private set; }

        public class Builder
        {
            readonly JobInfo job = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                job.Id = jobId;
                job.Service = jobService;
            }

            /// <summary>
            /// Latency, deadline, network type and byte estimates are discarded; Android's JobInfo
            /// keeps them and the scheduler waits for them.
            /// </summary>
            public Builder SetMinimumLatency(long minLatencyMillis) => this;

            public Builder SetOverrideDeadline(long maxExecutionDelayMillis) => this;

            public Builder SetRequiredNetworkType(NetworkType networkType) => this;

            public Builder SetEstimatedNetworkBytes(long downloadBytes, long uploadBytes) => this;

            public JobInfo Build() => job;
        }
    }

    public class JobScheduler : Java.Lang.Object
    {
        internal JobScheduler() { }

        public JobInfo GetPendingJob(int jobId) => AndroidPlatform.Jobs.TryGetValue(jobId, out var job) ? job : null;

        public int Schedule(JobInfo job)
        {
            AndroidPlatform.Jobs[job.Id] = job;
            return 1;
        }

        public void Cancel(int jobId) => AndroidPlatform.Jobs.Remove(jobId);
    }
}
