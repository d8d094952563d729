/*
 * Plugs the LantaVel module into the shared Syvatec shell. Init registers the module's setup
 * loader, the home page and the two web-socket handlers. AddFlyoutItem and AddMenuItem then build
 * the flyout, and the Tree item creates the pages that later calls depend on. Help calls arrive
 * through SetCallMe and leave through RemoveCallMe, which share the CallMe_Request page and its
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Forms.Models;
using LantaVel.Forms.Views;
using Syvatec.Forms.Services.WebSocket.Objects;
using Syvatec.Forms.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LantaVel.Forms
{
    public enum FlyoutItemsEnum { Settings, Tree }

    public enum FlyoutMenuItemsEnum { Help, About, Logout }

    /// <summary>The LantaVel module: its setup, the store's picking lists, its pages and menu entries.</summary>
    public static class LantaVel
    {
        /// <summary>The name of the RA setup that this device runs with (the "RASetup" setting).</summary>
        public static string RASetup
        {
            // Returns null until a setup has been chosen on the settings page.
            get => Preferences.Get("RASetup", null);
            set => Preferences.Set("RASetup", value);
        }

        public static jsonGetrasetup Setup { get; set; }
        public static bool IsMainApplication { get; set; }
        public static List<jsonPickinglistmaster> PickingListItems { get; } = new List<jsonPickinglistmaster>();
        public static PickingListsPage PickingListsPage { get; private set; }
        public static CallMeRequestPage CallMe_Request { get; private set; }

        public static void Init()
        {
            // The module's loader fetches the setup from the server through GetSetup.
            Syvatec.Forms.Syvatec.RegisterModule(nameof(LantaVel), async () => await Services.SyvatecService.GetSetup());
            Syvatec.Forms.Syvatec.HomePage = new HomePage();
            // Picking-list syncs and help calls both come in over the shared web socket.
            Syvatec.Forms.Services.SyvatecService.WebSocketService.Register(Services.SyvatecService.Sync_PickingList);
            Syvatec.Forms.Services.SyvatecService.WebSocketService.Register(Services.SyvatecService.RA_App_CallMe);
        }

        /// <summary>A new help call: listed, and the list shown on a woken screen.</summary>
        public static async void SetCallMe(jsonWsCallme message)
        {
            // CallMe_Request exists only after AddFlyoutItem has run with Tree, so that must
            // happen before any call arrives.
            CallMe_Request.ViewModel.ItemsSource.Add(message);
            DependencyService.Get<Services.IWakeUpService>()?.WakeUp();
            // Checked first so that a second call arriving while the list is open does not push
            // the page twice.
            if (!Shell.Current.Navigation.NavigationStack.Contains(CallMe_Request))
                await Shell.Current.Navigation.PushAsync(CallMe_Request);
        }

        /// <summary>A call taken: unlisted, and with no calls left a screen woken for them sleeps again.</summary>
        public static void RemoveCallMe(jsonWsCallme message)
        {
            // ToList takes a copy, so items can be removed without changing the collection that is
            // being enumerated. Every entry with the same message id goes, duplicates included.
            foreach (var i in CallMe_Request.ViewModel.ItemsSource.Where(i => i.envelope.messageid == message.envelope.messageid).ToList())
                CallMe_Request.ViewModel.ItemsSource.Remove(i);
            // The screen is allowed to sleep only once no call is left.
            if (!CallMe_Request.ViewModel.ItemsSource.Any())
                DependencyService.Get<Services.IWakeUpService>()?.Sleep();
        }

        /// <summary>Settings: the page that chooses the RA setup. Tree: the module's tabs beside home.</summary>
        public static void AddFlyoutItem(Flyout flyout, FlyoutItemsEnum item)
        {
            if (item == FlyoutItemsEnum.Settings)
            {
                // Settings adds one item and stops here, so it does not create the Tree pages.
                flyout.Items.Add(new FlyoutItem { Route = "settings", Title = Resources.AppResources.Settings, Items = { new ShellContent { Content = new SettingsPage() } } });
                return;
            }
            // The picking-list and help-call pages are created once and kept in static properties,
            // because other code reaches them directly. The other two tabs are built from a
            // template only when they are opened.
            PickingListsPage = new PickingListsPage();
            CallMe_Request = new CallMeRequestPage();
            AddTab("pickinglists", Resources.AppResources.PickingLists, new ShellContent { Content = PickingListsPage });
            AddTab("checkstocks", Resources.AppResources.CheckStocks, new ShellContent { ContentTemplate = new DataTemplate(typeof(CheckStocksPage)) });
            AddTab("notfounds", Resources.AppResources.ProductsNotFound, new ShellContent { ContentTemplate = new DataTemplate(typeof(NotFoundsPage)) });
        }

        /// <summary>
        /// Adds the tab to the static Flyout.TabBars, not to the flyout passed to AddFlyoutItem.
        /// </summary>
        static void AddTab(string route, string title, ShellContent content) =>
            Flyout.TabBars.Items.Add(new Tab { Route = route, Title = title, Items = { content } });

        public static void AddMenuItem(Flyout flyout, FlyoutMenuItemsEnum item)
        {
            switch (item)
            {
                case FlyoutMenuItemsEnum.Help:
                    flyout.AddMenuItem(Resources.AppResources.Help, async () =>
                    {
                        var reference = await Syvatec.Forms.Syvatec.DisplayPromptAsync(Resources.AppResources.Help, Resources.AppResources.HelpReference);
                        // A cancelled prompt gives null, and null?.Trim() is null, which does not
                        // equal string.Empty, so nothing happens. An entry of only spaces trims to
                        // "" and gets the alert.
                        if (reference?.Trim() == string.Empty)
                            await Syvatec.Forms.Syvatec.DisplayAlert(Resources.AppResources.AReferenceIsNeeded);
                        else if (reference != null)
                        {
                            var error = await Services.SyvatecService.CallMe(reference);
                            // An empty or null error from CallMe counts as success.
                            await Syvatec.Forms.Syvatec.DisplayAlert(string.IsNullOrEmpty(error) ? Resources.AppResources.HelpIsComing : error);
                        }
                    });
                    break;
                case FlyoutMenuItemsEnum.About:
                    // Shows the app name, then the version and build joined by a dot.
                    flyout.AddMenuItem(Resources.AppResources.About, () => Syvatec.Forms.Syvatec.DisplayAlert($"{AppInfo.Name} {AppInfo.VersionString}.{AppInfo.BuildString}"));
                    break;
                case FlyoutMenuItemsEnum.Logout:
                    flyout.AddMenuItem(Resources.AppResources.Logout, () => Syvatec.Forms.Services.SyvatecService.Logout());
                    break;
            }
        }
    }
}
