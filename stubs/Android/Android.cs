// Stand-in for the Android device (Mono.Android): the Android, Java and AndroidX members that the LantaVel
// platform services call. A plain stand-in: there is no phone here, so it keeps the device's state, which the
// Device program prints: its settings (sdk_int, android_id, install_non_market_apps, can_request_package_installs,
// heap_mb) are the app's preferences, set by the Device's arguments or its "set" command.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    public class Context
    {
        public const string PowerService = "power";
        public virtual Context ApplicationContext => this;
        public virtual string PackageName => "com.lantavel";
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Java.Lang.Class Class => new Java.Lang.Class(GetType());
        public Java.IO.File GetExternalFilesDir(string type) => OS.Environment.Folder("Android", "data", PackageName, "files", type);
        /// <summary>
        /// Any name other than the power service gives null here, where Android returns the
        /// matching system service.
        /// </summary>
        public object GetSystemService(string name) => name == PowerService ? new OS.PowerManager() : null;
    }

    public class ContentResolver
    {
        public Stream OpenInputStream(Net.Uri uri) => System.IO.File.OpenRead(uri.Path);
    }

    public class Intent
    {
        public Intent(string action) => Action = action;
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// Both arguments are ignored, so the intent gets no component and a null action, unlike
        /// Android, where it targets the given class.
        /// </summary>
        public Intent(Context context, Java.Lang.Class type) { }
        public string Action { get; private set; }
        public Net.Uri Data { get; }
        public Intent SetAction(string action) { Action = action; return this; }
    }

    public class IntentSender { }
}

namespace Android.Content.PM
{
    public enum PackageInstallMode { FullInstall = 1, InheritExisting = 2 }

    public class PackageManager
    {
        /// <summary>Whether the user let this app install packages ("Install unknown apps").</summary>
        public bool CanRequestPackageInstalls() => Xamarin.Essentials.Preferences.Get("can_request_package_installs", false);
        public PackageInstaller PackageInstaller { get; } = new PackageInstaller();
    }

    public class PackageInstaller
    {
        readonly List<Session> sessions = new List<Session>();

        /// <summary>The size of each package committed for install, for the device to print.</summary>
        public static List<long> Committed { get; } = new List<long>();

        public int CreateSession(SessionParams p) { sessions.Add(new Session()); return sessions.Count - 1; }
        public Session OpenSession(int id) => sessions[id];

        public class SessionParams { public SessionParams(PackageInstallMode mode) { } }

        public class Session
        {
            readonly MemoryStream package = new MemoryStream();
            public Stream OpenWrite(string name, long offset, long length) => package;
            /// <summary>
            /// Nothing is installed and the sender gets no status. The commit only records the
            /// bytes in the one stream that every OpenWrite call returns, whatever its name, offset
            /// and length.
            /// </summary>
            public void Commit(IntentSender sender) => Committed.Add(package.ToArray().LongLength);
        }
    }
}

namespace Android.App
{
    public class Activity : Content.Context
    {
        /// <summary>The activities started, such as a settings request, for the device to show.</summary>
        public static List<Content.Intent> Started { get; } = new List<Content.Intent>();
        /// <summary>
        /// The intent is only recorded. Unlike Android, no activity starts and no result ever comes
        /// back.
        /// </summary>
        public void StartActivityForResult(Content.Intent intent, int requestCode) => Started.Add(intent);
        public virtual bool MoveTaskToBack(bool nonRoot) => true;
    }

    public class Application
    {
        public static Content.Context Context { get; set; } = new Content.Context();
    }

    public class PendingIntent
    {
        public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, int flags) => new PendingIntent();
        public Content.IntentSender IntentSender { get; } = new Content.IntentSender();
    }
}

namespace Android.Net
{
    public class Uri
    {
        Uri(string value) => Value = value;
        public string Value { get; }
        public override string ToString() => Value;
        public string Path => new System.Uri(Value).LocalPath;
        public static Uri Parse(string value) => new Uri(value);
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBeanMr1 = 17, O = 26, Q = 29, R = 30 }

    [Flags]
    public enum WakeLockFlags { ScreenDim = 6, AcquireCausesWakeup = 0x10000000 }

    public static class Build
    {
        public static class VERSION { public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(Xamarin.Essentials.Preferences.Get("sdk_int", "30")); }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
        /// <summary>
        /// The folder is created here when missing, unlike Android, which does not create it.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Folder(type);

        /// <summary>A folder of the device's shared storage, kept in the app's data folder.</summary>
        public static Java.IO.File Folder(params string[] parts) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "storage", Path.Combine(parts))).FullName);
    }

    /// <summary>The screen: on, or off while the phone sleeps; a wake lock that causes a wake-up turns it on, and once released the screen times out.</summary>
    public class PowerManager
    {
        public static bool ScreenOn { get; set; } = true;
        public bool IsInteractive => ScreenOn;
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock(flags);

        public class WakeLock
        {
            readonly WakeLockFlags flags;
            public WakeLock(WakeLockFlags flags) => this.flags = flags;
            public bool IsHeld { get; private set; }
            public void Acquire()
            {
                IsHeld = true;
                ScreenOn |= flags.HasFlag(WakeLockFlags.AcquireCausesWakeup);
            }
            public void Release()
            {
                IsHeld = false;
                // Release turns the screen off at once and is not counted. One Release after two
                // Acquire calls frees the lock here, where Android's reference-counted lock stays
                // held and the screen only times out later.
                ScreenOn = false;
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSecuritySettings = "android.settings.SECURITY_SETTINGS";

        public static class Secure
        {
            public static int GetInt(Content.ContentResolver resolver, string name, int fallback) => Global.GetInt(resolver, name, fallback);
            /// <summary>
            /// The setting name is read as a preference key, and an unset one gives "device-1",
            /// where Android gives null.
            /// </summary>
            public static string GetString(Content.ContentResolver resolver, string name) => Xamarin.Essentials.Preferences.Get(name, "device-1");
        }

        public static class Global
        {
            public static int GetInt(Content.ContentResolver resolver, string name, int fallback) =>
                int.TryParse(Xamarin.Essentials.Preferences.Get(name, null), out var value) ? value : fallback;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast
    {
        /// <summary>The toasts shown, for the device to print.</summary>
        public static List<string> Shown { get; } = new List<string>();
        string text;
        public static Toast MakeText(Content.Context context, string text, ToastLength length) => new Toast { text = text };
        public void Show() => Shown.Add(text);
    }

    public class TextView
    {
        public enum BufferType { Normal }
        string text = string.Empty;
        float size = 14;
        int width;
        public TextView(Content.Context context) { }
        public Graphics.Typeface Typeface { get; set; }
        public int MeasuredHeight { get; private set; }
        public void SetText(string value, BufferType type) => text = value ?? string.Empty;
        public void SetTextSize(Util.ComplexUnitType unit, float value) => size = value;

        /// <summary>Lines of text at about half the text size per character, wrapped to the width given.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            width = widthMeasureSpec & 0x3FFFFFFF;
            var perLine = width > 0 ? Math.Max(1, (int)(width / (size * 0.5f))) : int.MaxValue;
            MeasuredHeight = (int)Math.Ceiling(size * 1.2f) * Math.Max(1, (text.Length + perLine - 1) / perLine);
        }
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal, Bold }

    public class Typeface
    {
        public static Typeface Default { get; } = new Typeface();
        public static Typeface Create(string family, TypefaceStyle style) => new Typeface();
    }

    public struct Color { }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px, Dip, Sp }
}

namespace Android.Views
{
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = int.MinValue }

    public class View
    {
        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) => AbsolutePath = path;
        public string AbsolutePath { get; }
    }
}

namespace Java.Lang
{
    public class Class
    {
        public Class(Type type) => Type = type;
        public Type Type { get; }
    }

    public class Runtime
    {
        public static Runtime GetRuntime() => new Runtime();
        /// <summary>What the app's process leaves free of the memory that the device gives it.</summary>
        public long FreeMemory() => TotalMemory() - System.Environment.WorkingSet;
        public long TotalMemory() => long.Parse(Xamarin.Essentials.Preferences.Get("heap_mb", "512")) << 20;
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// The authority is ignored and a file URI comes back, where Android's FileProvider gives a
        /// content URI under that authority.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse(new System.Uri(file.AbsolutePath).AbsoluteUri);
    }
}

namespace Android.App
{
    public class Notification
    {
        public string Title { get; private set; }
        public string Text { get; private set; }

        public class Builder
        {
            readonly Notification notification = new Notification();
            public Builder(Content.Context context, string channelId) { }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Notification Build() => notification;
        }
    }

    public class NotificationManager
    {
        static readonly NotificationManager manager = new NotificationManager();

        /// <summary>The notifications posted, for the device to print.</summary>
        public static List<Notification> Posted { get; } = new List<Notification>();

        public static NotificationManager FromContext(Content.Context context) => manager;

        /// <summary>
        /// The id is ignored, so posting twice with one id records two notifications, where Android
        /// replaces the first.
        /// </summary>
        public void Notify(int id, Notification notification) => Posted.Add(notification);
    }
}
