// Stand-in for the vendor's Syvatec.Forms framework: the module registry, the app's start, sleep and resume,
// the main thread and the alerts that the LantaVel code calls. Written from those calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using Syvatec.Forms.Services;
using Syvatec.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syvatec.Forms
{
    public interface IDisplay
    {
        bool Loading { get; set; }
        Syvatec.NetworkAccessEnum IsConnected { get; set; }
        Page CurrentPage { get; }
        Page MainPage { get; set; }
        string Name { get; }
        string Version { get; }
        void ShowSplash();
        void StartShell();
    }

    public enum FlyoutMenuItemsEnum { Notifications, Messages, User }

    public enum LedTypeEnum { Good, Error, Deactivated, Warning }

    public class UISetup
    {
        public bool BackgroundImageIsDark { get; set; }
        public string BackgroundImagePath { get; set; }
        public string LogoImagePath { get; set; }
    }

    /// <summary>The phone's reader: a code read (Read) is the message "Barcode" on the message hub; Scan opens the reader for it.</summary>
    public class BarcodeReaderService : IBarcodeReaderService
    {
        public static bool Open { get; private set; }

        public void Scan() => Open = true;

        public static void Read(string code)
        {
            Open = false;
            Syvatec.InvokeOnMainThread(() => MessagingCenter.Send(SyvatecService.MessageHub, "Barcode", code));
        }
    }

    public class SoftKeyboard : ISoftKeyboard
    {
        public static bool Shown { get; set; }

        public void Hide() => Shown = false;
    }

    public static class Syvatec
    {
        public enum NetworkAccessEnum { Disconnected, Connected }

        static IDisplay display;
        static readonly List<string> modules = new List<string>();
        static readonly List<Func<Task>> afterLoading = new List<Func<Task>>();

        public static Application App => display as Application;
        public static string Name => display?.Name;
        public static string Version => display?.Version;
        public static UISetup UISetup { get; } = new UISetup();
        public static NetworkAccessEnum IsConnected { get; set; } = NetworkAccessEnum.Connected;
        public static IEnumerable<Func<Task>> AfterLoading => afterLoading;
        public static IHomePage HomePage { get; set; }
        public static ISimpleAudioPlayer Beep { get; } = new SimpleAudioPlayer("beep");
        public static ISimpleAudioPlayer WrongBeep { get; } = new SimpleAudioPlayer("wrongbeep");

        /// <summary>Applies the app's theme (setting DarkMode) behind the platform's splash, runs each module's Init (a module
        /// registers itself through <see cref="RegisterModule"/>) and shows the app's splash.</summary>
        public static void Init(IDisplay app, Action[] moduleInits)
        {
            display = app;
            DependencyService.Register<BarcodeReaderService>();
            DependencyService.Register<SoftKeyboard>();
            Resources.Theme.Apply(App.Resources);
            if (DependencyService.Get<IThemeChangerService>() is IThemeChangerService theme)
            {
                display.MainPage = theme.Splash;
                theme.ApplyTheme(Xamarin.Essentials.Preferences.Get("DarkMode", false));
            }
            foreach (var init in moduleInits)
                init();
            display.ShowSplash();
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () => { display.StartShell(); return false; });
        }

        public static void RegisterModule(string name, Func<Task> afterLogin = null)
        {
            modules.Add(name);
            if (afterLogin != null)
                afterLoading.Add(afterLogin);
        }

        /// <summary>A module registered and named in the app's "VisibleModules" setting (comma separated).</summary>
        public static bool ModuleIsVisible(string module) =>
            modules.Contains(module) && Xamarin.Essentials.Preferences.Get("VisibleModules", "").Split(',').Contains(module);

        /// <summary>The framework's entries: a plain page of what it holds (the signed-in user and the device's memory, or the pushed messages of each kind).</summary>
        public static void AddMenuItem(Flyout flyout, FlyoutMenuItemsEnum item) =>
            flyout.AddMenuItem(item.ToString(), () => Shell.Current.Navigation.PushAsync(new ContentPage
            {
                Title = item.ToString(),
                Content = new ListView
                {
                    ItemsSource = item == FlyoutMenuItemsEnum.User
                        ? new[] { SyvatecService.UserInfo?.usercode, SyvatecService.Connection.StoreCode, SyvatecService.Connection.SyvatecHost, MemoryStatus }
                        : SyvatecService.WebSocketService.Received
                            .Where(m => m.Key == (item == FlyoutMenuItemsEnum.Notifications ? "pickinglistupdate" : "callme"))
                            .Select(m => m.Value).ToArray(),
                },
            }));

        /// <summary>The device's memory as its colour's name: Green, Orange or Red.</summary>
        static string MemoryStatus => DependencyService.Get<IMemoryService>() is IMemoryService memory
            ? "Memory " + typeof(Color).GetFields().First(f => f.FieldType == typeof(Color) && f.GetValue(null).Equals(memory.GetMemoryStatus())).Name : null;

        public static async Task OnStart() => await SyvatecService.DefaultCalls(SyvatecService.Connection, true);

        /// <summary>The app keeps its connection in the background, so that pushed calls still reach it, and goes on with it on resuming.</summary>
        public static Task OnSleep() => Task.CompletedTask;

        public static Task OnResume() => Task.CompletedTask;

        public static string ReplaceInvalidChars(string s) =>
            string.Concat(s.Select(c => System.IO.Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

        public static void InvokeOnMainThread(Action a) => Device.BeginInvokeOnMainThread(a);

        static Page AlertPage => (App?.MainPage as Shell)?.CurrentPage ?? App?.MainPage;

        public static Task DisplayAlert(string message) => DisplayAlert(Name, message, null, Resources.AppResources.Done);

        public static Task<bool> DisplayAlert(string message, string accept) =>
            DisplayAlert(Name, message, accept, Resources.AppResources.Cancel);

        /// <summary>A question (message, accept, cancel), or, when it starts with the app's name, a message under that title (title, message, cancel).</summary>
        public static Task<bool> DisplayAlert(string messageOrTitle, string acceptOrMessage, string cancel) =>
            messageOrTitle == Name ? DisplayAlert(Name, acceptOrMessage, null, cancel) : DisplayAlert(Name, messageOrTitle, acceptOrMessage, cancel);

        /// <summary>Raised on Xamarin.Forms' own alert channel, which the platform answers.</summary>
        public static Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(AlertPage, Page.AlertSignalName, args);
            return args.Result.Task;
        }

        public static Task<string> DisplayPromptAsync(string title, string message)
        {
            var args = new PromptArguments(title, message);
            MessagingCenter.Send(AlertPage, Page.PromptSignalName, args);
            return args.Result.Task;
        }

        /// <summary>Closes the popup or the page on top, once a page that can refuse has agreed; on a tab's root page it goes back home.</summary>
        public static async Task Hide()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            else if (Shell.Current?.CurrentPage is ICanCancelClosePage page && !await page.CheckIfClose())
                return;
            else if (Shell.Current?.Navigation.NavigationStack.Count > 1)
                await Shell.Current.Navigation.PopAsync();
            else
                await Shell.Current.GoToAsync("//main/home");
        }
    }
}
