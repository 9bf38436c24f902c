// Stands in for the smaller Mono.Android namespaces the app uses (Android, Android.Graphics[.Drawables],
// Android.Net, Android.Nfc[.Tech], Android.OS, Android.Provider, Android.Runtime, Android.Text[.Method],
// Android.Util, Android.Webkit) and for the Android Support library (Android.Support.V4.*).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int TabContent = 0x01020011;
            public const int TabHost = 0x01020012;
            public const int Tabs = 0x01020013;

            /// <summary>The id of "@android:id/name", or -1.</summary>
            internal static int Find(string name)
            {
                var field = typeof(Id).GetFields().FirstOrDefault(f => f.IsLiteral && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                return field == null ? -1 : (int)field.GetValue(null);
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static Color Black => Argb(255, 0, 0, 0);
        public static Color White => Argb(255, 255, 255, 255);
        public static Color Gray => Argb(255, 136, 136, 136);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode() { }

            public static Mode SrcIn { get; } = new Mode();
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Art is blank: a drawable is its resource id and a colour filter.</summary>
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int resourceId) { ResourceId = resourceId; }

        public int ResourceId { get; }

        public Color? ColorFilter { get; private set; }

        public Drawable Mutate() => this;

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Nfc
{
    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        NfcAdapter() { }

        /// <summary>Null when the device has no NFC.</summary>
        public static NfcAdapter GetDefaultAdapter(Context context) => AndroidPlatform.NfcSupported ? new NfcAdapter() : null;

        public bool IsEnabled => AndroidPlatform.NfcEnabled;

        /// <summary>
        /// The pending intent, filters and tech lists are ignored, so every tag goes to this
        /// activity, while Android dispatches only matching intents, through the PendingIntent.
        /// </summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists) => AndroidPlatform.NfcForeground = activity;

        public void DisableForegroundDispatch(Activity activity)
        {
            if (AndroidPlatform.NfcForeground == activity)
                AndroidPlatform.NfcForeground = null;
        }
    }

    public class NdefRecord : Java.Lang.Object
    {
        public const short TnfWellKnown = 1;

        readonly byte[] type, id, payload;

        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            Tnf = tnf;
            this.type = type;
            this.id = id;
            this.payload = payload;
        }

        public static IList<byte> RtdText { get; } = Array.AsReadOnly(new byte[] { 0x54 });

        public short Tnf { get; }

        public byte[] GetPayload() => payload;

        internal int Size => 6 + type.Length + id.Length + payload.Length;

        /// <summary>A well-known text record: status byte (UTF-8, language length), language, text.</summary>
        public static NdefRecord CreateTextRecord(string languageCode, string text)
        {
            var lang = Encoding.ASCII.GetBytes(languageCode);
            var body = Encoding.UTF8.GetBytes(text);
            return new NdefRecord(TnfWellKnown, RtdText.ToArray(), new byte[0], new[] { (byte)lang.Length }.Concat(lang).Concat(body).ToArray());
        }

        /// <summary>The text of a well-known text record.</summary>
        public string Text
        {
            get
            {
                int langLength = payload[0] & 0x3F;
                var encoding = (payload[0] & 0x80) == 0 ? Encoding.UTF8 : Encoding.Unicode;
                return encoding.GetString(payload, 1 + langLength, payload.Length - 1 - langLength);
            }
        }
    }

    public class NdefMessage : Java.Lang.Object
    {
        readonly NdefRecord[] records;

        public NdefMessage(NdefRecord[] records) { this.records = records; }

        public NdefRecord[] GetRecords() => records;

        /// <summary>
        /// Only the length is computed, and the bytes stay zero, while Android encodes the records.
        /// </summary>
        public byte[] ToByteArray() => new byte[records.Sum(r => r.Size)];
    }

    /// <summary>A tag held to the phone: an NDEF tag with one message.</summary>
    public class Tag : Java.Lang.Object
    {
        internal Tag(NdefMessage message) { Message = message; }

        public NdefMessage Message { get; internal set; }
    }
}

namespace Android.Nfc.Tech
{
    public class Ndef : Java.Lang.Object
    {
        readonly Tag tag;

        Ndef(Tag tag) { this.tag = tag; }

        public static Ndef Get(Tag tag) => tag?.Message == null ? null : new Ndef(tag);

        public NdefMessage CachedNdefMessage => tag.Message;

        /// <summary>
        /// Connect does nothing and is never required, while Android needs it before any I/O on the
        /// tag.
        /// </summary>
        public void Connect() { }

        /// <summary>
        /// These are fixed values and a write has no size check, while on Android both come from
        /// the tag and an oversized message fails.
        /// </summary>
        public bool IsWritable => true;

        public int MaxSize => 888;

        public void WriteNdefMessage(NdefMessage msg) => tag.Message = msg;
    }

    public class NdefFormatable : Java.Lang.Object
    {
        readonly Tag tag;

        NdefFormatable(Tag tag) { this.tag = tag; }

        public static NdefFormatable Get(Tag tag) => tag == null || tag.Message != null ? null : new NdefFormatable(tag);

        public void Connect() { }

        public void Format(NdefMessage firstMessage) => tag.Message = firstMessage;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes { IceCreamSandwich = 14, JellyBeanMr2 = 18, M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidPlatform.SdkInt;
        }
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => System.Environment.TickCount64;
    }

    public interface IBinder { }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(AndroidPlatform.StoragePath, type));
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionManageApplicationsSettings = "android.settings.MANAGE_APPLICATIONS_SETTINGS";
    }
}

namespace Android.Runtime
{
    /// <summary>The Java name of a class; layouts name own views by it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000 }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        LinkMovementMethod() { }

        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        /// <summary>Null namespace matches any.</summary>
        string GetAttributeValue(string namespaceURI, string name);
    }

    public static class Log
    {
        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            lock (AndroidPlatform.Log)
                AndroidPlatform.Log.Add(level + "/" + tag + ": " + msg);
            return msg?.Length ?? 0;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 1, so dp and px are equal here; on Android the density follows the screen, such
        /// as 2 or 3.
        /// </summary>
        public float Density => 1f;
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Other extensions, such as mp4, give null here, though Android maps them.
        /// </summary>
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg",
            ["png"] = "image/png", ["gif"] = "image/gif", ["doc"] = "application/msword", ["xls"] = "application/vnd.ms-excel",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["zip"] = "application/zip", ["apk"] = "application/vnd.android.package-archive",
        };

        MimeTypeMap() { }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>Null for an unknown extension.</summary>
        public string GetMimeTypeFromExtension(string extension) => types.TryGetValue(extension, out var t) ? t : null;
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
            internal string Text { get; set; }
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// The icon is dropped, though Android refuses to post a notification without one.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                notification.Text = style.Text;
                return this;
            }

            /// <summary>
            /// The pattern is dropped, while Android keeps it on the notification.
            /// </summary>
            public Builder SetVibrate(long[] pattern) => this;

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        NotificationManagerCompat() { }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// The notification is only stored by id, replacing any earlier entry, while Android also
        /// shows it.
        /// </summary>
        public void Notify(int id, Notification notification) => AndroidPlatform.Notifications[id] = notification;
    }
}

namespace Android.Support.V4.View
{
    /// <summary>The app imports Android.Support.V4.View without using a type from it.</summary>
    internal static class NamespaceMarker { }
}

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Only the file name follows the authority, so same-named files in different folders share
        /// a URI, while Android builds the path from the configured paths and throws for a file
        /// outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + System.IO.Path.GetFileName(file.AbsolutePath));
    }
}

namespace Android.Support.V4.Content.Res
{
    /// <summary>
    /// Android throws Resources.NotFoundException for an id that names no drawable, while here no
    /// id is checked.
    /// </summary>
    public static class ResourcesCompat
    {
        /// <summary>Any id gives a blank drawable.</summary>
        public static Drawable GetDrawable(Resources res, int id, Resources.Theme theme) => new Drawable(id);
    }
}
