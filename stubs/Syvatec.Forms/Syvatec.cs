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
        public static UISetup UISetup { get; } = new UISetup();
        public static NetworkAccessEnum IsConnected { get; set; } = NetworkAccessEnum.Connected;
        public static IEnumerable<Func<Task>> AfterLoading => afterLoading;
        public static IHomePage HomePage { get; set; }
        public static ISimpleAudioPlayer Beep { get; } = new SimpleAudioPlayer("beep");
        public static ISimpleAudioPlayer WrongBeep { get; } = new SimpleAudioPlayer("wrongbeep");

        /// <summary>Runs each module's Init (a module registers itself through <see cref="RegisterModule"/>) and shows the splash.</summary>
        public static void Init(IDisplay app, Action[] moduleInits)
        {
            display = app;
            DependencyService.Register<BarcodeReaderService>();
            DependencyService.Register<SoftKeyboard>();
            Resources.Theme.Apply(App.Resources);
            foreach (var init in moduleInits)
                init();
            display.ShowSplash();
        }

        public static void RegisterModule(string name, Func<Task> afterLogin = null)
        {
            modules.Add(name);
            if (afterLogin != null)
                afterLoading.Add(afterLogin);
        }

        public static bool ModuleIsVisible(string module) => modules.Contains(module);

        public static void AddMenuItem(Flyout flyout, FlyoutMenuItemsEnum item) =>
            flyout.AddMenuItem(item.ToString(), () => DisplayAlert(item == FlyoutMenuItemsEnum.User ? SyvatecService.UserInfo?.usercode ?? "-" : item.ToString()));

        public static async Task OnStart()
        {
            display.StartShell();
            await SyvatecService.DefaultCalls(SyvatecService.Connection, true);
        }

        public static async Task OnSleep() => SyvatecService.WebSocketService.Stop();

        public static async Task OnResume() => SyvatecService.WebSocketService.Start();

        public static string ReplaceInvalidChars(string s) =>
            string.Concat(s.Select(c => System.IO.Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

        public static void InvokeOnMainThread(Action a) => Device.BeginInvokeOnMainThread(a);

        static Page AlertPage => (App?.MainPage as Shell)?.CurrentPage ?? App?.MainPage;

        public static Task DisplayAlert(string message) => DisplayAlert(Name, message, null, Resources.AppResources.Done);

        public static Task<bool> DisplayAlert(string message, string accept) =>
            DisplayAlert(Name, message, accept, Resources.AppResources.Cancel);

        public static Task<bool> DisplayAlert(string message, string accept, string cancel) =>
            DisplayAlert(Name, message, accept, cancel);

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

        /// <summary>Closes the page on top of the shell's navigation stack.</summary>
        public static async Task Hide()
        {
            if (Shell.Current?.Navigation.NavigationStack.Count > 1)
                await Shell.Current.Navigation.PopAsync();
        }
    }
}
