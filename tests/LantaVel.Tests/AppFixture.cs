using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LantaVel.Droid;
using LantaVel.Server;
using Rg.Plugins.Popup.Services;
using Syvatec.Forms.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LantaVel.Tests
{
    /// <summary>The server stand-in on a free loopback port over a copy of its data, and the app started through MainActivity as the device starts it.</summary>
    public sealed class AppFixture : IAsyncLifetime
    {
        public StoreServer Server { get; private set; }
        public MainActivity Activity { get; private set; }
        public string LastAlert { get; private set; }

        public async Task InitializeAsync()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lantavel-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("LANTAVEL_DATA", folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "store.json"), Path.Combine(folder, "store.json"));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StoreServer(Path.Combine(folder, "store.json"), port);
            Server.Start();
            Preferences.Set("SyvatecHost", "127.0.0.1:" + port);
            Preferences.Set("RASetup", "STORE");
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => { LastAlert = a.Message; a.SetResult(Accept); });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => a.SetResult(Answer));
            Activity = await FormsAppCompatActivity.Launch<MainActivity>();
            await Until(() => Application.Current.MainPage is Flyout && PopupNavigation.Instance.PopupStack.Any());
        }

        public Task DisposeAsync()
        {
            Server.Dispose();
            return Task.CompletedTask;
        }

        /// <summary>Whether alerts are accepted; else they are cancelled.</summary>
        public bool Accept { get; set; }

        /// <summary>What the next prompt is answered with.</summary>
        public string Answer { get; set; }

        public void ClearAlert() => LastAlert = null;

        public Task<T> Run<T>(Func<Task<T>> work) => MainLooper.InvokeAsync(work);

        public Task Run(Func<Task> work) => MainLooper.InvokeAsync(work);

        public Task Run(Action work) => MainLooper.InvokeAsync(work);

        /// <summary>Waits, up to ten seconds, for the main thread to see a condition hold.</summary>
        public async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200; i++)
            {
                if (await MainLooper.InvokeAsync(async () => condition()))
                    return;
                await Task.Delay(50);
            }
            throw new TimeoutException("the app never got there");
        }

        public static T Find<T>(Element root, string name) where T : Element =>
            Walk(root).OfType<T>().FirstOrDefault(e => e.StyleId == name || name == null);

        public static System.Collections.Generic.IEnumerable<T> All<T>(Element root) => Walk(root).OfType<T>();

        static System.Collections.Generic.IEnumerable<Element> Walk(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Walk));

        /// <summary>A tap on a row of a grouped list, as the platform reports it.</summary>
        public static void TapRow(ListView list, object item)
        {
            var groups = list.ItemsSource.Cast<System.Collections.IEnumerable>().ToList();
            var group = groups.FindIndex(g => g.Cast<object>().Contains(item));
            list.NotifyRowTapped(group, groups[group].Cast<object>().ToList().IndexOf(item), null);
        }

        /// <summary>Opens a list from its tab of the picking lists, as a tap on its row does; null when nothing opens.</summary>
        public async Task<Page> Open(string pickinglist, int tab)
        {
            var lists = Forms.LantaVel.PickingListsPage;
            LastAlert = null;
            await Run(() => Shell.Current.GoToAsync("//main/pickinglists"));
            await Select(lists.ViewModel, tab);
            await Run(() =>
            {
                lists.ViewModel.Filter = lists.ViewModel.Search = string.Empty;
                lists.ViewModel.Refresh();
                TapRow(Find<ListView>(lists, "ListView"), Forms.LantaVel.PickingListItems.Single(i => i.pickinglist == pickinglist));
            });
            try { await Until(() => Shell.Current.Navigation.NavigationStack.Count > 1 || LastAlert != null); }
            catch (TimeoutException) { }
            return await Run(async () => Shell.Current.Navigation.NavigationStack.Count > 1 ? Shell.Current.Navigation.NavigationStack.Last() : null);
        }

        /// <summary>Chooses a tab of the lists; the view model switches later on the main thread, so only a change is asked for.</summary>
        public async Task Select(Forms.ViewModels.PickingListsViewModel vm, int tab)
        {
            await Until(() => !vm.IsBusy);
            if (await Run(async () => vm.TabSelected != tab))
                await Run(() => vm.TabSelected = tab);
            await Until(() => vm.TabSelected == tab && !vm.IsBusy);
        }

        /// <summary>Back on the shell, and wait until the lists tab shows again.</summary>
        public async Task Back()
        {
            await Run(() => Shell.Current.SendBackButtonPressed());
            await Until(() => Shell.Current.Navigation.NavigationStack.Count == 1);
        }

        /// <summary>Signs in through the login popup, as a user does.</summary>
        public async Task SignIn(string user = "anna", string password = "anna1")
        {
            if (Syvatec.Forms.Services.SyvatecService.UserInfo?.usercode == user.ToUpper())
                return;
            if (Syvatec.Forms.Services.SyvatecService.UserInfo != null)
                await Run(() => Syvatec.Forms.Services.SyvatecService.Logout());
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is LoginPopupPage);
            await Run(() =>
            {
                Forms.LantaVel.PickingListItems.Clear();
                var popup = PopupNavigation.Instance.PopupStack.Last();
                Find<Entry>(popup, "User").Text = user;
                Find<Entry>(popup, "Password").Text = password;
                ((IButtonController)Find<Button>(popup, "Login")).SendClicked();
            });
            await Until(() => Forms.LantaVel.PickingListItems.Count > 0 && !PopupNavigation.Instance.PopupStack.Any());
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
