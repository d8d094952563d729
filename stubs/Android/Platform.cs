// Stand-in for Xamarin.Forms.Platform.Android on a phone that is not there: Forms.Init installs a headless
// Xamarin.Forms platform (its main thread is a real thread with a queue, with timers and a resources provider),
// and FormsAppCompatActivity carries the app through the activity's lifecycle. No renderer: pages are not drawn.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Android.OS
{
    public class Bundle { }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The app's main thread: one thread that runs what is posted to it, in order.</summary>
    public sealed class MainLooper : SynchronizationContext
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly MainLooper context = new MainLooper();
        static Thread thread;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Start()
        {
            lock (queue)
            {
                if (thread != null)
                    return;
                thread = new Thread(() =>
                {
                    SetSynchronizationContext(context);
                    foreach (var action in queue.GetConsumingEnumerable())
                    {
                        try { action(); }
                        catch (Exception e) { Console.Error.WriteLine("Main thread: " + e); }
                    }
                }) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        public static void Post(Action action) => queue.Add(action);

        /// <summary>Runs work on the main thread and waits for it, including what it awaits there.</summary>
        public static Task<T> InvokeAsync<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { done.SetResult(await work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public static Task InvokeAsync(Func<Task> work) => InvokeAsync(async () => { await work(); return true; });

        public static Task InvokeAsync(Action work) => InvokeAsync(async () => work());

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
                d(state);
            else
                InvokeAsync(() => d(state)).Wait();
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity and bundle are ignored. No Android renderers are set up, only headless
        /// services whose main thread is a thread of its own.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            MainLooper.Start();
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessResourcesProvider>();
            IsInitialized = true;
        }

        sealed class HeadlessResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class HeadlessTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => MainLooper.Post(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>The app's own storage (image caches and the like): a folder of the app's data.</summary>
        sealed class AppStorage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }

        sealed class HeadlessPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !MainLooper.IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is always light here, whatever the device's dark mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainLooper.Post(action);
            public Ticker CreateTicker() => new HeadlessTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14 };
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Nothing is downloaded: the stream is always null, where the Android platform fetches
            /// the URI.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);
            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
            /// <summary>
            /// Opening a URI does nothing here, unlike Android, which starts an activity to view
            /// it.
            /// </summary>
            public void OpenUriAction(Uri uri) { }
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => MainLooper.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures 100 by 40 whatever the constraints, unlike Android, which
            /// measures its native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        }
    }

    /// <summary>An activity that hosts a Xamarin.Forms application; its lifecycle starts, sleeps and resumes it.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;

        public Application Application => application;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart()
        {
            if (!started)
                application?.SendStart();
            started = true;
        }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() => application?.SendSleep();

        protected virtual void OnRestart() => application?.SendResume();

        /// <summary>Like the platform, it shows the application's main page: the page appears, the one it replaces disappears.</summary>
        protected void LoadApplication(Application app)
        {
            application = app;
            var shown = app.MainPage;
            shown?.SendAppearing();
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage) || app.MainPage == shown)
                    return;
                shown?.SendDisappearing();
                shown = app.MainPage;
                shown?.SendAppearing();
            };
        }

        /// <summary>Launches an activity as Android does, on the main thread: OnCreate, OnStart, OnResume.</summary>
        public static Task<T> Launch<T>() where T : FormsAppCompatActivity, new()
        {
            MainLooper.Start();
            return MainLooper.InvokeAsync(async () =>
            {
                var activity = new T();
                activity.OnCreate(null);
                activity.OnStart();
                activity.OnResume();
                return activity;
            });
        }

        /// <summary>The user leaves the app (OnPause, OnStop) or comes back to it (OnRestart, OnStart, OnResume).</summary>
        public Task Sleep() => MainLooper.InvokeAsync(() => { OnPause(); OnStop(); });

        public Task Wake() => MainLooper.InvokeAsync(() => { OnRestart(); OnStart(); OnResume(); });

        /// <summary>The task moves behind the others: the activity stops.</summary>
        public override bool MoveTaskToBack(bool nonRoot)
        {
            _ = Sleep();
            return true;
        }
    }
}
