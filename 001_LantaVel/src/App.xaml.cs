/*
 * The Xamarin.Forms application object, which also serves as the IDisplay host for the Syvatec
 * framework. The constructor sets Android lifecycle options, marks LantaVel as the main
 * application, then hands itself and the Init callbacks of the LantaVel and Syvatec_CDC modules to
 * Syvatec.Init. ShowSplash and StartShell swap MainPage between a loading page and a flyout whose
 * entries come from LantaVel, Syvatec and, when visible, Syvatec_CDC. Lifecycle events run the
 * base handler first, then Syvatec's.
 */
using Sharpnado.MaterialFrame;
using System;
using System.Linq;
using Syvatec.Forms;
using Syvatec.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat;
using Application = Xamarin.Forms.Application;

namespace LantaVel
{
    public partial class App : Application , IDisplay
    {
        public App()
        {
            InitializeComponent();

			Initializer.Initialize(false,false);
	 
            // On Android, pages get no Disappearing or Appearing events when the app pauses or
            // resumes, and the keyboard stays open on resume.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .SendDisappearingEventOnPause(false)
                .SendAppearingEventOnResume(false)
                .ShouldPreserveKeyboardOnResume(true);
   
            // Set before Syvatec.Init, which receives this module's Init as a callback.
            LantaVel.Forms.LantaVel.IsMainApplication = true; 
            Syvatec.Forms.Syvatec.Init(this, new Action[] { Forms.LantaVel.Init, Syvatec_CDC.Forms.Syvatec_CDC.Init });

       }

        public bool Loading { get; set; }
        public Syvatec.Forms.Syvatec.NetworkAccessEnum IsConnected { get; set; }

        public Page CurrentPage
        {
            get
            {
                // Returns the top of MainPage's navigation stack, falling back to MainPage when
                // the stack is empty; with no MainPage the result is null.
                return Application.Current.MainPage?.Navigation.NavigationStack.LastOrDefault() ?? base.MainPage;
            }
        }

        /// <summary>
        /// The explicit IDisplay member reads and writes base.MainPage directly.
        /// </summary>
        Page IDisplay.MainPage
        {
            get { return base.MainPage; }
            set { base.MainPage = value; }
        }

        public string Name
        {
            get { return Xamarin.Essentials.AppInfo.Name; }
        }
        public string Version
        {
            // Version "1.2" with build "34" yields "1.2.34".
            get { return Xamarin.Essentials.AppInfo.VersionString + "." + Xamarin.Essentials.AppInfo.BuildString; }
        }

        public void ShowSplash()
        {
            MainPage = new LantaVel.Views.LoadPage();
        }

        public void StartShell()
        { 
            // An existing Flyout is replaced by an empty Page before the new one is built.
            if (MainPage is Flyout)
                MainPage = new Page();

            var flayout = new Syvatec.Forms.Views.Flyout();
            Forms.LantaVel.AddFlyoutItem(flayout, Forms.FlyoutItemsEnum.Settings);
            Forms.LantaVel.AddFlyoutItem(flayout, Forms.FlyoutItemsEnum.Tree);
            Forms.LantaVel.AddMenuItem(flayout, Forms.FlyoutMenuItemsEnum.Help);
            Forms.LantaVel.AddMenuItem(flayout, Forms.FlyoutMenuItemsEnum.About);
            // Syvatec_CDC entries are added only when that module is visible.
            if (Syvatec.Forms.Syvatec.ModuleIsVisible("Syvatec_CDC"))
            {
                Syvatec_CDC.Forms.Syvatec_CDC.AddMenuItem(flayout, Syvatec_CDC.Forms.FlyoutMenuItemsEnum.Nazpocitac1);
                Syvatec_CDC.Forms.Syvatec_CDC.AddMenuItem(flayout, Syvatec_CDC.Forms.FlyoutMenuItemsEnum.Nazpocitac2);
                Syvatec_CDC.Forms.Syvatec_CDC.AddMenuItem(flayout, Syvatec_CDC.Forms.FlyoutMenuItemsEnum.Nazpocitac3);
            }
            Syvatec.Forms.Syvatec.AddMenuItem(flayout, Syvatec.Forms.FlyoutMenuItemsEnum.Notifications);
            Syvatec.Forms.Syvatec.AddMenuItem(flayout, Syvatec.Forms.FlyoutMenuItemsEnum.Messages);
            Forms.LantaVel.AddMenuItem(flayout, Forms.FlyoutMenuItemsEnum.Logout);
            Syvatec.Forms.Syvatec.AddMenuItem(flayout, Syvatec.Forms.FlyoutMenuItemsEnum.User);

            // LED slots 0 to 3 get fixed states.
            flayout.SetLed(0, LedTypeEnum.Good);
            flayout.SetLed(1, LedTypeEnum.Error);
            flayout.SetLed(2, LedTypeEnum.Deactivated);
            flayout.SetLed(3, LedTypeEnum.Warning);
            MainPage = flayout;
            // Refresh runs after the flyout becomes MainPage.
            flayout.Refresh();
        }

        /// <summary>
        /// Being async void, the override returns to Xamarin.Forms at the first await, before
        /// Syvatec.OnStart finishes.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            await Syvatec.Forms.Syvatec.OnStart();
        }

        protected override async void OnSleep()
        {
            base.OnSleep();
            await Syvatec.Forms.Syvatec.OnSleep();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            await Syvatec.Forms.Syvatec.OnResume();
        }
    }
}
