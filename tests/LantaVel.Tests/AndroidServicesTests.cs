/*
 * Drives the Android services of the running app through the shared fixture: the update download
 * and its outcomes, the checks that allow installs from other sources, memory status, text
 * measuring, theme switching, notifications against toasts, and waking the device for help calls.
 * The update tests go through Offer, which signs in, writes or deletes the package under the
 * LANTAVEL_DATA updates folder, sets the version the server offers and reruns the framework's
 * default calls. Each of those tests ends in Restore, called from a finally block, which puts the
 * version back to "1.0.1", removes the preferences the test set and clears Home.Updating. Device
 * conditions such as SDK level, install leave and heap size are set as Preferences keys before a
 * case runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Activity = Android.App.Activity;
using NotificationManager = Android.App.NotificationManager;
using Android.Content.PM;
using LantaVel.Droid;
using LantaVel.Forms.Views;
using Syvatec.Forms.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Service = LantaVel.Forms.Services.SyvatecService;

namespace LantaVel.Tests
{
    /// <summary>
    /// Joining the "app" collection gives this class the one AppFixture shared with the other test
    /// classes, so all of them act on the same running app and server and do not run in parallel.
    /// </summary>
    [Collection("app")]
    public class AndroidServicesTests
    {
        readonly AppFixture app;
        public AndroidServicesTests(AppFixture app) => this.app = app;

        /// <summary>
        /// The framework's home page is cast to the app's HomePage; the cast throws if another page
        /// type was set.
        /// </summary>
        static HomePage Home => (HomePage)Syvatec.Forms.Syvatec.HomePage;

        /// <summary>The server offers a version of the app (with no file when package is null), and the framework's update check runs as at a sign-in.</summary>
        async Task Offer(string version, byte[] package)
        {
            await app.SignIn();
            // CreateDirectory makes the updates folder when it is absent and returns it when it
            // exists, so repeated offers reuse the same LantaVel.apk path.
            var apk = Path.Combine(Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("LANTAVEL_DATA"), "updates")).FullName, "LantaVel.apk");
            // Deleting the file leaves the server with no package, which is how
            // AFailedDownloadShowsItsMessageAndEndsTheUpdate gets its 404.
            if (package == null)
                File.Delete(apk);
            else
                File.WriteAllBytes(apk, package);
            // The version is written while holding a lock on Server.Data, so the change does not
            // interleave with other code that locks the same object.
            lock (app.Server.Data)
                app.Server.Data["apps"][0]["version"] = version;
            // With the alert cleared first, a test that waits for LastAlert to be non-null knows
            // the alert came from this offer.
            app.ClearAlert();
            await app.Run(() => SyvatecService.DefaultCalls(SyvatecService.Connection, true));
        }

        /// <summary>
        /// Only the preferences named by the caller are removed, so each test lists every key it
        /// set.
        /// </summary>
        async Task Restore(params string[] settings)
        {
            lock (app.Server.Data)
                app.Server.Data["apps"][0]["version"] = "1.0.1";
            foreach (var setting in settings)
                Preferences.Remove(setting);
            await app.Run(() => Home.Updating = false);
        }

        [Fact]
        public async Task ANewerVersionDownloadsWithItsProgressAndGoesToThePackageInstaller()
        {
            // This preference passes the install leave check;
            // WithoutLeaveToInstallTheSettingsAreAskedAndNothingDownloads covers the case without
            // it.
            Preferences.Set("can_request_package_installs", "true");
            // Clearing the committed sizes lets Contains(300_000) match only this run's package.
            PackageInstaller.Committed.Clear();
            try
            {
                await Offer("1.0.2", new byte[300_000]);
                // Both must hold: the installer received all 300,000 bytes and the download
                // progress reached 1f.
                await app.Until(() => PackageInstaller.Committed.Contains(300_000) && Home.ViewModel.DownloadProgress == 1f);
                // Updating is read on the main thread, and it stays true after the package goes to
                // the installer.
                Assert.True(await app.Run(async () => Home.Updating));
                Assert.Null(app.LastAlert);
            }
            finally { await Restore("can_request_package_installs"); }
        }

        /// <summary>
        /// An offer of "0.9.1", older than the restored "1.0.1", saves the package instead of
        /// installing it; SDK 29 uses storage/Download while SDK 30 and 31 use the app's own
        /// files/Download folder.
        /// </summary>
        [Theory]
        [InlineData("29", "storage/Download")]
        [InlineData("30", "storage/Android/data/com.lantavel/files/Download")]
        [InlineData("31", "storage/Android/data/com.lantavel/files/Download")]
        public async Task AnOlderVersionLandsInTheDocumentsFolderWithTheInstruction(string sdk, string folder)
        {
            Preferences.Set("can_request_package_installs", "true");
            Preferences.Set("sdk_int", sdk);
            // The expected path is rooted at LANTAVEL_DATA, so the storage folders of each case
            // sit under the test data folder.
            var apk = Path.Combine(Environment.GetEnvironmentVariable("LANTAVEL_DATA"), folder, "LantaVel.apk");
            try
            {
                await Offer("0.9.1", new byte[] { 1, 2, 3 });
                // The wait needs both the alert and Updating back to false, since an older version
                // ends the update with the instruction rather than an install.
                await app.Until(() => app.LastAlert != null && !Home.Updating);
                Assert.Equal($"The installer is in {apk}.\nUninstall the app, then install it from there.", app.LastAlert);
                Assert.Equal(3, new FileInfo(apk).Length);
                // The saved path is also kept in the "Updating" preference, which Restore removes
                // afterwards.
                Assert.Equal(apk, Preferences.Get("Updating", null));
            }
            finally { await Restore("can_request_package_installs", "sdk_int", "Updating"); }
        }

        [Fact]
        public async Task AFailedDownloadShowsItsMessageAndEndsTheUpdate()
        {
            Preferences.Set("can_request_package_installs", "true");
            try
            {
                // A null package deletes the file, so the download fails with the server's 404 and
                // that status text appears in the alert.
                await Offer("1.0.2", null);
                await app.Until(() => app.LastAlert != null && !Home.Updating);
                Assert.Contains("(404) Not Found", app.LastAlert);
            }
            finally { await Restore("can_request_package_installs"); }
        }

        /// <summary>
        /// On SDK 30 the leave comes from can_request_package_installs; on SDK 22 and 16 from
        /// install_non_market_apps, where "1" allows and "0" opens the security settings. The
        /// expected text ends in a space because an intent without data formats as "Action ".
        /// </summary>
        [Theory]
        [InlineData("30", "can_request_package_installs", "true", null)]
        [InlineData("22", "install_non_market_apps", "1", null)]
        [InlineData("22", "install_non_market_apps", "0", "android.settings.SECURITY_SETTINGS ")]
        [InlineData("16", "install_non_market_apps", "0", "android.settings.SECURITY_SETTINGS ")]
        public async Task InstallsFromOtherSourcesAreAskedForInTheSettingsWhenNotAllowed(string sdk, string setting, string value, string asked)
        {
            Preferences.Set("sdk_int", sdk);
            Preferences.Set(setting, value);
            Activity.Started.Clear();
            try
            {
                // The check returns true exactly when no settings screen is started.
                Assert.Equal(asked == null, DependencyService.Get<IFileSystemService>().CheckInstallNonMarketApps());
                Assert.Equal(asked == null ? new string[0] : new[] { asked }, Activity.Started.Select(i => $"{i.Action} {i.Data}"));
            }
            finally { await Restore("sdk_int", setting); }
        }

        /// <summary>
        /// Without the leave preference, the offer opens the unknown sources settings once and
        /// Updating never turns true.
        /// </summary>
        [Fact]
        public async Task WithoutLeaveToInstallTheSettingsAreAskedAndNothingDownloads()
        {
            Activity.Started.Clear();
            try
            {
                await Offer("1.0.2", new byte[10]);
                Assert.False(await app.Run(async () => Home.Updating));
                Assert.Equal("android.settings.MANAGE_UNKNOWN_APP_SOURCES", Activity.Started.Single().Action);
            }
            finally { await Restore(); }
        }

        [Fact]
        public async Task MemoryIsRedWhenTheAppFillsTheDevicesHeapAndGreenWithRoomToSpare()
        {
            var memory = DependencyService.Get<IMemoryService>();
            try
            {
                // A heap of 1 MB counts as filled by the app and gives red; 1000000 MB leaves room
                // and gives green.
                Preferences.Set("heap_mb", "1");
                Assert.Equal(Color.Red, memory.GetMemoryStatus());
                Preferences.Set("heap_mb", "1000000");
                Assert.Equal(Color.Green, memory.GetMemoryStatus());
            }
            finally { await Restore("heap_mb"); }
        }

        [Fact]
        public void AMeasuredTextGrowsWithItsLinesAndItsFont()
        {
            var meter = DependencyService.Get<ITextMeterService>();
            // Each call measures at a width of 200; twenty copies of "Shoes " wrap onto more lines
            // than one word does, and a font of 28 is taller than 14.
            var line = meter.MeasureTextSize("Shoes", 200, 14);
            Assert.True(line > 0);
            Assert.True(meter.MeasureTextSize(string.Concat(Enumerable.Repeat("Shoes ", 20)), 200, 14) > line);
            Assert.True(meter.MeasureTextSize("Shoes", 200, 28) > line);
        }

        [Fact]
        public async Task TheThemeFollowsTheDarkModeSetting()
        {
            var theme = DependencyService.Get<IThemeChangerService>();
            await app.Run(() => theme.ApplyTheme(true));
            // RequestedTheme is polled rather than read once, since the theme may not be visible
            // right after ApplyTheme returns.
            await app.Until(() => Application.Current.RequestedTheme == OSAppTheme.Dark);
            await app.Run(() => theme.ApplyTheme(false));
            await app.Until(() => Application.Current.RequestedTheme == OSAppTheme.Light);
        }

        [Fact]
        public async Task AMessageIsANotificationWhileTheAppIsAwayAndAToastOnAnotherPage()
        {
            var notifications = DependencyService.Get<INotificationService>();
            NotificationManager.Posted.Clear();
            Android.Widget.Toast.Shown.Clear();
            // While the activity sleeps, a message becomes a notification titled "LantaVel"; once
            // it is awake, the same call shows a toast.
            await app.Activity.Sleep();
            try
            {
                await app.Run(() => notifications.Show("PL001 changed"));
                Assert.Equal("LantaVel: PL001 changed", NotificationManager.Posted.Select(n => $"{n.Title}: {n.Text}").Single());
            }
            finally { await app.Activity.Wake(); }
            await app.Run(() => notifications.Show("PL002 changed"));
            await app.Until(() => Android.Widget.Toast.Shown.Contains("PL002 changed"));
        }

        [Fact]
        public async Task AHelpCallWakesASleepingDeviceThatSleepsAgainOnceItIsTaken()
        {
            await app.SignIn();
            Android.OS.PowerManager.ScreenOn = false;
            await app.Activity.Sleep();
            try
            {
                // CallMe returns an empty string when the call is sent.
                Assert.Equal(string.Empty, await app.Run(() => Service.CallMe("Aisle 9")));
                var other = await app.Run(() => Service.RA_App_CallMe());
                // Setting deviceid to "device-2" makes the polled messages come from another
                // device, so this device reacts to the call.
                other.Attributes["deviceid"] = new[] { "device-2" };
                await Syvatec.Forms.Services.WebSocket.WebSocketService.Poll(other);
                // The first call must both turn the screen on and open the app before the second
                // one is sent.
                await app.Until(() => Android.OS.PowerManager.ScreenOn && MainActivity.AppIsOpen);
                Assert.Equal(string.Empty, await app.Run(() => Service.CallMe("Aisle 10")));
                await Syvatec.Forms.Services.WebSocket.WebSocketService.Poll(other);
                // After the second call the requests list holds two entries.
                await app.Until(() => Forms.LantaVel.CallMe_Request.ViewModel.ItemsSource.Count == 2);

                // ToList takes a copy, so the loop walks a fixed set even if ItemsSource changes
                // while calls are handled.
                foreach (var call in Forms.LantaVel.CallMe_Request.ViewModel.ItemsSource.ToList())
                    Assert.Equal(string.Empty, await app.Run(() => Service.ManageCallMe(call.envelope.messageid)));
                await Syvatec.Forms.Services.WebSocket.WebSocketService.Poll(other);
                // Once every call is taken, the device turns the screen off and the app closes
                // again.
                await app.Until(() => !Android.OS.PowerManager.ScreenOn && !MainActivity.AppIsOpen);
            }
            finally
            {
                // The screen flag, the wake and the Back run in finally so later tests find the
                // app awake and on the root page.
                Android.OS.PowerManager.ScreenOn = true;
                await app.Activity.Wake();
                await app.Back();
            }
        }
    }
}
