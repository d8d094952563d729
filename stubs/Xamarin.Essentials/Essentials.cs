// Stand-in for Xamarin.Essentials on this device (the served package throws off a phone): AppInfo from the
// app's settings (appsettings.json beside the program), Preferences in a JSON file, the app's folders,
// the main thread through Xamarin.Forms' Device.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    static class Settings
    {
        static JObject all;
        public static JObject All => all ??= File.Exists(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            ? JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))) : new JObject();
        public static string Get(string key, string fallback) => All.Value<string>(key) ?? fallback;
    }

    public static class AppInfo
    {
        public static string Name => Settings.Get("AppName", "LantaVel");
        public static string VersionString => Settings.Get("AppVersion", "1.0");
        public static string BuildString => Settings.Get("AppBuild", "1");
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(Environment.GetEnvironmentVariable("LANTAVEL_DATA") ?? Path.Combine(Path.GetTempPath(), AppInfo.Name)).FullName;
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }

    /// <summary>Values kept in preferences.json in the app's data folder; a missing key falls back to the app's settings.</summary>
    public static class Preferences
    {
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");
        static JObject Load()
        {
            lock (typeof(Preferences))
                return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
        }

        public static string Get(string key, string defaultValue) => Load().Value<string>(key) ?? Settings.Get(key, defaultValue);
        /// <summary>
        /// Only strings are stored here, so a bool is parsed from text, unlike Xamarin.Essentials,
        /// which stores typed values.
        /// </summary>
        public static bool Get(string key, bool defaultValue) => bool.TryParse(Get(key, null), out var b) ? b : defaultValue;

        public static void Set(string key, string value)
        {
            lock (typeof(Preferences))
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, all.ToString());
            }
        }

        public static void Remove(string key)
        {
            lock (typeof(Preferences))
            {
                var all = Load();
                all.Remove(key);
                File.WriteAllText(FilePath, all.ToString());
            }
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;
    }

    public static class Vibration
    {
        /// <summary>
        /// An empty body in this stub; Xamarin.Essentials vibrates the device.
        /// </summary>
        public static void Vibrate() { }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double height, double density) { Height = height; Density = density; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Only stored here; Xamarin.Essentials keeps the screen awake while it is true.
        /// </summary>
        public static bool KeepScreenOn { get; set; }
        /// <summary>
        /// Fixed numbers here, unlike Xamarin.Essentials, which reads the device's screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1920, 3);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android in this stub; Xamarin.Essentials reports the platform the app runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        static readonly string[] releases = { "4.1", "4.2", "4.3", "4.4", "4.4W", "5.0", "5.1", "6.0", "7.0", "7.1", "8.0", "8.1", "9", "10", "11", "12", "12L", "13", "14" };

        /// <summary>The Android release of the device's SDK level (setting sdk_int, 16 to 34).</summary>
        public static string VersionString => releases[int.Parse(Preferences.Get("sdk_int", "30")) - 16];
    }
}
