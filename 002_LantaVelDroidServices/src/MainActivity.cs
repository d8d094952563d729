/*
 * Starts the Android side of the app. It initialises Xamarin.Forms, registers each platform
 * service with the DependencyService, then loads the shared App. It keeps a static handle to
 * itself and a flag for whether it is in the foreground, so other code can reach the activity and
 * tell if the user is looking at it.
 */
using Android.OS;
using LantaVel.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LantaVel.Droid
{
    /// <summary>The activity that Android launches: it starts Xamarin.Forms, registers the platform services and loads the app.</summary>
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Current { get; private set; }
        public static bool AppIsOpen { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before anything else runs, so services created during startup can already reach
            // the activity through Current.
            Current = this;
            // Forms must be initialised before services are registered and before LoadApplication
            // builds the App, which resolves them.
            Xamarin.Forms.Platform.Android.Forms.Init(this, savedInstanceState);
            DependencyService.Register<FileSystemService>();
            DependencyService.Register<MemoryService>();
            DependencyService.Register<NotificationService>();
            DependencyService.Register<TextMeterService>();
            DependencyService.Register<ThemeChangerService>();
            DependencyService.Register<WakeUpService>();
            DependencyService.Register<AndroidNotificationManager>();
            LoadApplication(new App());
        }

        protected override void OnResume()
        {
            base.OnResume();
            // AppIsOpen is true only between OnResume and OnPause, that is, while the activity is
            // in the foreground.
            AppIsOpen = true;
        }

        protected override void OnPause()
        {
            // Cleared before base.OnPause so the flag is already false while the pause runs.
            AppIsOpen = false;
            base.OnPause();
        }

        public void ApplyTheme(bool darkMode) => Xamarin.Forms.Application.Current.UserAppTheme = darkMode ? OSAppTheme.Dark : OSAppTheme.Light;

        /// <summary>Brings the app back in front when it was left.</summary>
        public void BringToFront()
        {
            // Does nothing while the activity is in the foreground.
            if (!AppIsOpen)
                Wake();
        }
    }
}
