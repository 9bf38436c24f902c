// The console device that plays the Android phone for the app (a stand-in): it sets up the Android stand-in
// (AndroidPlatform), starts the app's launcher activity, carries out the user's and the hardware's commands on the
// UI thread and prints the screen as text. Used by Program (stdin) and by tests (in-process).
using System;
using System.Collections.Generic;
using StackTrace = System.Diagnostics.StackTrace;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.FullFragging.Views;
using Plugin.FilePicker;

namespace Lantano.Maintenance.Device
{
    /// <summary>The phone. The Android stand-in is static, so there is one phone per process; Start again
    /// closes the running app and starts it anew.</summary>
    public class Phone
    {
        readonly List<string> notes = new List<string>();
        TaskCompletionSource<string> fileChoice;
        string[] fileTypes;
        int intentsSeen;
        static DateTime lastTap; // the app's tap guard (SingleClickHelper) is process-wide, so is the pace

        Phone() { }

        /// <summary>How long a command may keep the app busy before the screen is printed anyway.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>The least time between two taps (tap, long, check, item).</summary>
        public TimeSpan TapInterval { get; set; } = TimeSpan.FromMilliseconds(1100);

        /// <summary>The device's storage (Download/ under it): LANTANO_DEVICE_DIR, else a "device" folder in the
        /// user's local data.</summary>
        public static string DefaultStoragePath =>
            Environment.GetEnvironmentVariable("LANTANO_DEVICE_DIR") is string dir && dir.Length > 0 ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LantanoMaintenance", "device");

        /// <summary>The activity on top, null when the app is closed.</summary>
        public Activity Top => AndroidPlatform.TopActivity;

        /// <summary>Sets up the platform and starts the app's launcher activity (after closing a running app).</summary>
        public static Phone Start(string storagePath = null, TimeSpan? timeout = null)
        {
            // The phones the app is made for run in Czech: numbers are typed with a decimal comma.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("cs-CZ");
            AndroidPlatform.ResourceType = typeof(Lantano.Maintenance.Droid.Resource);
            AndroidPlatform.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            AndroidPlatform.StoragePath = storagePath ?? DefaultStoragePath;
            Directory.CreateDirectory(Path.Combine(AndroidPlatform.StoragePath, "Download"));
            var phone = new Phone();
            if (timeout != null)
                phone.Timeout = timeout.Value;
            CrossFilePicker.ChooseFile = phone.ChooseFile;
            // Bottom first, so no activity below comes back to the front while the app closes.
            // Dismissed before their activities go, not just dropped: the app keeps what it knows of an open dialog in statics.
            phone.Do(() => AndroidPlatform.Dialogs.ToList().ForEach(d => d.Dismiss()));
            phone.Do(() => AndroidPlatform.Activities.ToList().ForEach(a => a.Finish()));
            AndroidPlatform.Dialogs.Clear();
            AndroidPlatform.Toasts.Clear();
            phone.intentsSeen = AndroidPlatform.ExternalIntents.Count;
            MvvmCross.Droid.Platform.MvxAndroidSetupSingleton.Restart();
            AndroidPlatform.Launch(typeof(Lantano.Maintenance.Droid.Setup).Assembly);
            phone.Settle();
            return phone;
        }

        Task<string> ChooseFile(string[] allowedTypes)
        {
            fileTypes = allowedTypes;
            fileChoice = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return fileChoice.Task;
        }

        bool WaitingForUser => AndroidPlatform.PendingScan != null || fileChoice?.Task.IsCompleted == false;

        /// <summary>Runs the action on the UI thread, then runs the UI until it is idle.</summary>
        void Do(Action action)
        {
            AndroidPlatform.Ui.Post(_ => action(), null);
            Settle();
        }

        /// <summary>Runs the UI queue until it is empty and nothing is in flight (or the app waits for the camera or
        /// the file picker), and stays so for a moment: work finishing on other threads posts back shortly.</summary>
        bool Settle()
        {
            var end = DateTime.UtcNow + Timeout;
            while (true)
            {
                try
                {
                    if (AndroidPlatform.Ui.WaitIdle(TimeSpan.FromMilliseconds(100)) || WaitingForUser)
                    {
                        Thread.Sleep(30);
                        if (!AndroidPlatform.Ui.RunPending() && (AndroidPlatform.Ui.IsIdle || WaitingForUser))
                            return true;
                    }
                }
                catch (Exception x)
                {
                    notes.Add("error: " + Describe(x));
                }
                if (DateTime.UtcNow > end)
                {
                    notes.Add("busy: the app is still working");
                    return false;
                }
            }
        }

        static string Describe(Exception x)
        {
            while (x is TargetInvocationException && x.InnerException != null)
                x = x.InnerException;
            var method = new StackTrace(x).GetFrame(0)?.GetMethod();
            return x.GetType().Name + ": " + x.Message + (method == null ? "" : " (at " + method.DeclaringType?.Name + "." + method.Name + ")");
        }

        /// <summary>Carries out one command (the commands are listed in Program.cs) and returns the screen after it.</summary>
        public string Run(string command)
        {
            notes.Clear();
            AndroidPlatform.Toasts.Clear();
            intentsSeen = AndroidPlatform.ExternalIntents.Count;
            var parts = (command ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts.Length > 0 ? parts[0] : "show", a = parts.Length > 1 ? parts[1] : null, b = parts.Length > 2 ? parts[2] : null;
            string rest = a == null ? null : b == null ? a : a + " " + b;
            try
            {
                Execute(verb, a, b, rest);
            }
            catch (DeviceException x)
            {
                notes.Add("? " + x.Message);
            }
            return Screen();
        }

        void Execute(string verb, string a, string b, string rest)
        {
            switch (verb)
            {
                case "show": Settle(); break;
                case "tap": Input(a, v => v.PerformClick(), "tap: nothing happened (disabled or no handler)"); break;
                case "long": Input(a, v => v.PerformLongClick(), "long: nothing happened"); break;
                case "pull": Input(a, v => v is ViewGroup g && Pull(g), "pull: not a layout"); break;
                case "type": Input(a, v => v is TextView t && t.Enabled && (t.Text = b ?? "") != null, "type: not an enabled text field", false); break;
                case "check": Input(a, v => v is CompoundButton c && c.PerformClick(), "check: not an enabled check box"); break;
                case "enter": Input(a, v => v.DispatchKey(Keycode.Enter), "enter: not handled", false); break;
                case "item": Item(a, b); break;
                case "back": Do(AndroidPlatform.Back); break;
                case "tab":
                    var tabs = Top as MvxTabsFragmentActivity ?? throw new DeviceException("no tabs on this screen");
                    var tab = tabs.Tabs.FirstOrDefault(t => t.Tag == rest || t.Title == rest) ?? throw new DeviceException("no tab " + rest);
                    Do(() => tabs.OnTabChanged(tab.Tag));
                    break;
                case "menu":
                    var menu = AndroidPlatform.Dialogs.LastOrDefault() as ContextMenu ?? throw new DeviceException("no menu open");
                    int resId = Resources.GetIdentifier(rest ?? "", "id", null);
                    var chosen = (int.TryParse(rest, out int n) ? menu.Items.ElementAtOrDefault(n - 1)
                        : menu.Items.FirstOrDefault(i => resId != 0 && i.ItemId == resId || i.TitleFormatted == rest)) ?? throw new DeviceException("no menu item " + rest);
                    Do(() => menu.Select(chosen));
                    break;
                case "dialog": Dialog(a); break;
                case "time":
                    if (!DateTime.TryParseExact(a ?? "", "H:mm", null, System.Globalization.DateTimeStyles.None, out var time))
                        throw new DeviceException("time HH:MM");
                    if (AndroidPlatform.Dialogs.LastOrDefault() is TimePickerDialog picker)
                        Do(() => picker.UpdateTime(time.Hour, time.Minute));
                    else
                    {
                        var clock = Shown<TimePicker>() ?? throw new DeviceException("no time picker open");
                        Do(() => (clock.Hour, clock.Minute) = (time.Hour, time.Minute));
                    }
                    break;
                case "date":
                    if (!DateTime.TryParseExact(a ?? "", "d.M.yyyy", null, System.Globalization.DateTimeStyles.None, out var date))
                        throw new DeviceException("date D.M.YYYY");
                    var calendar = Shown<DatePicker>() ?? throw new DeviceException("no date picker open");
                    Do(() => calendar.UpdateDate(date.Year, date.Month - 1, date.Day));
                    break;
                case "scan":
                    if (AndroidPlatform.PendingScan == null)
                        throw new DeviceException("the camera is not scanning");
                    Do(() => AndroidPlatform.CompleteScan(rest?.Replace("\\t", "\t")));
                    break;
                case "nfc":
                    if (AndroidPlatform.NfcForeground == null)
                        notes.Add("nfc: no activity listens for tags");
                    Do(() => AndroidPlatform.DeliverNfcTag(rest ?? ""));
                    break;
                case "file":
                    var choice = fileChoice;
                    if (choice == null || choice.Task.IsCompleted)
                        throw new DeviceException("no file picker open");
                    if (rest != null && !File.Exists(rest))
                        throw new DeviceException("no file " + rest);
                    Do(() => choice.TrySetResult(rest == null ? null : Path.GetFullPath(rest)));
                    break;
                case "jobs": Do(AndroidPlatform.RunJobs); break;
                case "boot": Do(AndroidPlatform.Boot); break;
                case "notify":
                    var shown = AndroidPlatform.Notifications.Keys.ToList();
                    int key = int.TryParse(a, out int k) && shown.Contains(k) ? k : k >= 1 && k <= shown.Count ? shown[k - 1] : throw new DeviceException("no notification " + a);
                    Do(() => AndroidPlatform.TapNotification(key));
                    break;
                default: throw new DeviceException("unknown command " + verb);
            }
        }

        /// <summary>A finger drags down over the layout and lets go (pull-to-refresh): down, move, up as the layout
        /// sees them before its children.</summary>
        static bool Pull(ViewGroup g)
        {
            foreach (var (action, y) in new[] { (MotionEventActions.Down, 0f), (MotionEventActions.Move, 1000f), (MotionEventActions.Up, 1000f) })
                g.OnInterceptTouchEvent(new MotionEvent(action, y));
            return true;
        }

        T Shown<T>() where T : View => Views(Top?.ContentView).OfType<T>().FirstOrDefault(v => IsShown(v));

        /// <summary>A person taps at most about once a second (the app drops taps under a second apart): a tap waits
        /// until TapInterval has passed since the one before.</summary>
        void Pace()
        {
            var wait = lastTap + TapInterval - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            lastTap = DateTime.UtcNow;
        }

        void Input(string id, Func<View, bool> action, string failed, bool tap = true)
        {
            var view = Find(id) ?? throw new DeviceException("no view " + id + " on the screen");
            if (tap)
                Pace();
            Do(() =>
            {
                if (!action(view))
                    notes.Add(failed);
            });
        }

        /// <summary>Row n (from 1) of a list: taps the row, or the view id in it; on an auto-complete field, picks
        /// suggestion n.</summary>
        void Item(string listId, string rest)
        {
            var list = Find(listId) ?? throw new DeviceException("no view " + listId + " on the screen");
            var args = (rest ?? "").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0 || !int.TryParse(args[0], out int n) || n < 1)
                throw new DeviceException("item LIST N [ID]");
            if (list is AutoCompleteTextView field)
            {
                if (field.Adapter == null || n > field.Adapter.Count)
                    throw new DeviceException("no suggestion " + n);
                Do(() => field.PerformCompletion(n - 1));
                return;
            }
            var row = (list as ViewGroup)?.GetChildAt(n - 1) ?? throw new DeviceException("no row " + n + " in " + listId);
            Pace();
            if (args.Length > 1)
            {
                var target = Find(args[1], row) ?? throw new DeviceException("no view " + args[1] + " in row " + n);
                Do(() =>
                {
                    if (!target.PerformClick())
                        notes.Add("item: nothing happened (disabled or no handler)");
                });
            }
            else if (list is ListView listView)
                Do(() => listView.PerformItemClick(row, n - 1, listView.Adapter.GetItemId(n - 1)));
            else
                Do(() => row.PerformClick());
        }

        void Dialog(string which)
        {
            var dialog = AndroidPlatform.Dialogs.LastOrDefault() ?? throw new DeviceException("no dialog open");
            int.TryParse(which, out int n);
            var alert = dialog as AlertDialog;
            var button = which == "ok" ? alert?.GetButton((int)DialogButtonType.Positive)
                : which == "cancel" ? alert?.GetButton((int)DialogButtonType.Negative)
                : n >= 1 ? alert?.Buttons.ElementAtOrDefault(n - 1) : null;
            if (button != null)
                Do(() => button.PerformClick());
            else if (which == "cancel")
                Do(dialog.Cancel);
            else
                throw new DeviceException("no such button");
        }

        static Android.Content.Res.Resources Resources => AndroidPlatform.Resources;

        /// <summary>The view with the id name on the top activity's screen (or under root), visible ones first.</summary>
        public View Find(string idName, View root = null)
        {
            int id = Resources.GetIdentifier(idName ?? "", "id", null);
            if (id == 0)
                return null;
            var all = Views(root ?? Top?.ContentView).Where(v => v.Id == id).ToList();
            return all.FirstOrDefault(v => IsShown(v)) ?? all.FirstOrDefault();
        }

        static IEnumerable<View> Views(View v)
        {
            if (v == null)
                yield break;
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var c in Views(g.GetChildAt(i)))
                        yield return c;
        }

        /// <summary>Visible, and so are its parents (up to root).</summary>
        static bool IsShown(View v, View root = null)
        {
            for (; v != null; v = v == root ? null : v.Parent as View)
                if (v.Visibility != ViewStates.Visible)
                    return false;
            return true;
        }

        /// <summary>The screen as text: the top activity, its tabs, its visible views in layout order (list rows
        /// numbered from 1), then dialogs, toasts since the last command, notifications, waiting hardware and notes.</summary>
        public string Screen()
        {
            var s = new StringBuilder();
            var top = Top;
            s.AppendLine(top == null ? "(no activity: the app is closed)" : top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : " " + Quote(top.Title)));
            if (top is MvxTabsFragmentActivity tabs)
                s.AppendLine("tabs: " + string.Join(" ", tabs.Tabs.Select(t => t.Tag + (t.Tag == tabs.CurrentTabTag ? "*" : ""))));
            Walk(s, top?.ContentView);
            foreach (var d in AndroidPlatform.Dialogs.ToList())
                s.AppendLine(DescribeDialog(d));
            foreach (var t in AndroidPlatform.Toasts.ToList())
                s.AppendLine("toast: " + Quote(t));
            foreach (var n in AndroidPlatform.Notifications.ToList())
                s.AppendLine("notification " + n.Key + ": " + Quote(n.Value.Title) + " " + Quote(n.Value.Text));
            foreach (var i in AndroidPlatform.ExternalIntents.Skip(intentsSeen).ToList())
                s.AppendLine("intent: " + i.Action + " " + i.Data + " " + i.Type);
            if (AndroidPlatform.PendingScan != null)
                s.AppendLine("camera: scanning (scan TEXT, or scan to cancel)");
            if (fileChoice?.Task.IsCompleted == false)
                s.AppendLine("file picker: " + string.Join(",", fileTypes ?? Array.Empty<string>()) + " (file PATH, or file to cancel)");
            foreach (var n in notes)
                s.AppendLine(n);
            return s.ToString();
        }

        static void Walk(StringBuilder s, View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
                return;
            bool list = v is AdapterView || v is MvxLinearLayout;
            if (list || v is TextView t && t.Text.Length > 0 || IdName(v) != null)
                s.AppendLine(DescribeView(v));
            if (v is AutoCompleteTextView field && field.IsPopupShowing && field.Adapter != null)
                for (int i = 0; i < field.Adapter.Count; i++)
                    s.AppendLine("  " + (i + 1) + ". " + Compact(field.Adapter.GetView(i, null, null)));
            if (v is not ViewGroup g)
                return;
            for (int i = 0; i < g.ChildCount; i++)
                if (list)
                    s.AppendLine("  " + (i + 1) + ". " + Compact(g.GetChildAt(i)));
                else
                    Walk(s, g.GetChildAt(i));
        }

        /// <summary>"idName Kind "text" checked enabled".</summary>
        static string DescribeView(View v)
        {
            var s = new StringBuilder(IdName(v) ?? "-").Append(' ').Append(v.GetType().Name.Split('`')[0]);
            if (v is TextView t)
                s.Append(' ').Append(Quote(t.Text));
            if (v is CompoundButton c)
                s.Append(c.Checked ? " checked" : " unchecked");
            if (v is DatePicker d)
                s.Append($" {d.DayOfMonth}.{d.Month + 1}.{d.Year}");
            if (v is TimePicker p)
                s.Append($" {p.Hour:00}:{p.Minute:00}");
            if (v is ViewGroup g && (v is AdapterView || v is MvxLinearLayout))
                s.Append(" (" + g.ChildCount + " items)");
            return s.Append(v.Enabled ? " enabled" : " disabled").ToString();
        }

        /// <summary>A list row on one line: its visible texts and checks, by id.</summary>
        static string Compact(View row)
        {
            return string.Join(", ", Views(row).OfType<TextView>().Where(t => IsShown(t, row) && (t.Text.Length > 0 || IdName(t) != null))
                .Select(t => (IdName(t) == null ? "" : IdName(t) + " ") + Quote(t.Text)
                    + (t is CompoundButton c ? (c.Checked ? " checked" : " unchecked") : "") + (t.Enabled ? "" : " disabled")));
        }

        static string DescribeDialog(Dialog d)
        {
            if (d is ContextMenu menu)
                return "menu: " + string.Join(", ", menu.Items.Select((i, n) => (n + 1) + " " + Quote(i.TitleFormatted)));
            var s = new StringBuilder(d is TimePickerDialog p ? $"time picker: {p.HourOfDay:00}:{p.Minute:00}" : "dialog:");
            if (d.Title != null)
                s.Append(' ').Append(Quote(d.Title));
            if (d is AlertDialog a)
            {
                if (a.Message != null)
                    s.Append(' ').Append(Quote(a.Message));
                foreach (var b in a.Buttons)
                    s.Append(" [").Append(b.Text).Append(']');
            }
            else if (d.GetType() != typeof(Dialog))
                s.Append(' ').Append(d.GetType().Name);
            return s.ToString();
        }

        /// <summary>The app's id name of the view; null for none or a framework id (@android:id/...).</summary>
        static string IdName(View v) => v.Id != View.NoId && v.Id >> 24 == 0x7f ? Resources.GetResourceEntryName(v.Id) : null;

        static string Quote(string text) => "\"" + (text ?? "").Replace("\r", "").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
    }

    /// <summary>A command the device cannot carry out (shown as a "?" note).</summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }
}
