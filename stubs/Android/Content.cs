// Stands in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents,
// receivers, permissions, and resources read from the app's Resources folder (values/*.xml, ids from the app's
// generated Resource class).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.App.Job;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string DownloadService = "download";
        public const string JobSchedulerService = "jobscheduler";
        public const string AlarmService = "alarm";

        public virtual Resources Resources => AndroidPlatform.Resources;

        public virtual Context ApplicationContext => AndroidPlatform.Application;

        public string PackageName => AndroidPlatform.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return LayoutInflater.From(this);
                case InputMethodService: return new InputMethodManager();
                case DownloadService: return new DownloadManager();
                case JobSchedulerService: return new JobScheduler();
                case AlarmService: return new AlarmManager();
                default: return null;
            }
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void StartActivity(Intent intent) => AndroidPlatform.StartActivity(this, intent);

        public ComponentName StartService(Intent service) => AndroidPlatform.StartService(service);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => AndroidPlatform.RegisterReceiver(this, receiver, filter);

        public void UnregisterReceiver(BroadcastReceiver receiver) => AndroidPlatform.UnregisterReceiver(receiver);

        /// <summary>
        /// Does nothing; Android applies the theme's attributes to the context.
        /// </summary>
        public virtual void SetTheme(int resId) { }
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, NewTask = 0x10000000, SingleTop = 0x20000000, ClearTask = 0x8000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action) { Action = action; }

        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, Java.Lang.Class.FromType(type)); }

        public Intent(Context packageContext, Java.Lang.Class cls) { Component = new ComponentName(packageContext, cls); }

        public string Action { get; private set; }

        public string Type { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public ComponentName Component { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, Java.Lang.Class cls) { Type = cls.Type; }

        /// <summary>The .NET class of the component.</summary>
        public Type Type { get; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    /// <summary>Every permission is granted on the device.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Always Granted, whatever the name or package; Android reports Denied for permissions
        /// that were not granted.
        /// </summary>
        public Permission CheckPermission(string permName, string packageName) => Permission.Granted;
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale => new Java.Util.Locale(AndroidPlatform.Language);
    }

    /// <summary>Names and ids come from the app's Resource class (AndroidPlatform.ResourceType); values from the
    /// values*/ XML files in AndroidPlatform.ResourcesPath.</summary>
    public class Resources : Java.Lang.Object
    {
        Dictionary<int, (string Type, string Name)> names;
        Dictionary<(string Type, string Name), int> ids;
        Dictionary<(string Type, string Name), string> values;

        internal Resources() { }

        public Configuration Configuration { get; } = new Configuration();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        void Load()
        {
            if (names != null)
                return;
            names = new Dictionary<int, (string, string)>();
            ids = new Dictionary<(string, string), int>();
            foreach (var nested in AndroidPlatform.ResourceType?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var type = nested.Name == "Attribute" ? "attr" : nested.Name.ToLowerInvariant();
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)f.GetValue(null);
                    names.TryAdd(id, (type, f.Name));
                    ids[(type, f.Name)] = id;
                }
            }
            values = new Dictionary<(string, string), string>();
            // Only the unqualified values folder is read, so strings do not follow
            // Configuration.Locale; Android picks the values folder that matches the language.
            var dir = Path.Combine(AndroidPlatform.ResourcesPath, "values");
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                        values[(e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName, (string)e.Attribute("name"))] = Unescape(e.Value);
        }

        static string Unescape(string s)
        {
            // Only trims and removes one pair of outer quotes; Android also collapses runs of
            // whitespace in unquoted text.
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2);
            return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        /// <summary>0 when there is no such resource.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Load();
            // The name must be the bare entry name, and defPackage is unused; Android also accepts
            // "type/name" and "package:type/name" forms in name.
            return ids.TryGetValue((defType, name), out var id) ? id : 0;
        }

        public string GetResourceEntryName(int resid)
        {
            Load();
            var framework = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == resid);
            if (framework != null)
                return framework.Name.ToLowerInvariant();
            if (!names.TryGetValue(resid, out var n))
                throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));
            return n.Name;
        }

        public string GetResourceTypeName(int resid)
        {
            Load();
            if (!names.TryGetValue(resid, out var n))
                throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));
            return n.Type;
        }

        /// <summary>A value from values*/ by type and name ("string", "color" ...), or null.</summary>
        public string GetValue(string type, string name)
        {
            Load();
            return values.TryGetValue((type, name), out var v) ? v : null;
        }

        public string GetString(int id)
        {
            var value = GetValue("string", GetResourceEntryName(id));
            return value ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        /// <summary>Java format specifiers (%s, %d, %1$s) are filled as String.format does.</summary>
        public string GetString(int id, params object[] formatArgs)
        {
            int next = 0;
            // Only %s, %d and %%, with optional n$ positions, are filled. Other specifiers such as
            // %.2f stay as text, where Android's formatter would apply them.
            return Regex.Replace(GetString(id), @"%(?:(\d+)\$)?([sd%])", m =>
                m.Groups[2].Value == "%" ? "%" : Convert.ToString(formatArgs[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++]));
        }

        /// <summary>Resolves a reference as written in XML: "@string/x", "@+id/x"; other text as is.</summary>
        internal string ResolveText(string value)
        {
            if (value != null && value.StartsWith("@string/"))
                return GetValue("string", value.Substring(8)) ?? value;
            return value;
        }

        public sealed class Theme : Java.Lang.Object
        {
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
