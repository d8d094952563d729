// Stand-in for the vendor's shell (Flyout, a Xamarin.Forms Shell with its tab bar, menu items and LEDs),
// its home-page contract, its login popup, the tab badges and the list grouping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syvatec.Forms.Services;
using Xamarin.Forms;

namespace Syvatec.Forms.Views
{
    public interface IHomePage
    {
        bool Updating { get; set; }
        Task Show();
        void SetTitleView();
    }

    public class Flyout : Shell
    {
        public static TabBar TabBars { get; private set; }
        public static bool ForceNavigateToRoot { get; set; }
        public LedTypeEnum[] Leds { get; } = new LedTypeEnum[4];

        /// <summary>The tab bar "main" with the home page as its first tab, "home".</summary>
        public Flyout()
        {
            TabBars = new TabBar { Route = "main" };
            if (Syvatec.HomePage is Page home)
                TabBars.Items.Add(new Tab { Route = "home", Title = Syvatec.Name, Items = { new ShellContent { Content = home } } });
            Items.Add(TabBars);
        }

        public void AddMenuItem(string text, Func<Task> action) =>
            Items.Add(new MenuItem { Text = text, Command = new Command(async () => await action()) });

        public void SetLed(int index, LedTypeEnum state) => Leds[index] = state;

        Page reached;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(CurrentState))
                Reached();
        }

        /// <summary>A page reached (its content made, as a renderer makes it): the pages are told that scanning may change hands,
        /// it updates from its view model, and its button shows if it has one.</summary>
        async void Reached()
        {
            (CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
            if (Current == this)
                MessagingCenter.Send<object>(SyvatecService.MessageHub, "EnableBarcode");
            var page = CurrentPage;
            if (page == null || page == reached)
                return;
            reached = page;
            if (page is ViewModels.IPageHasViewModel p)
            {
                p.StartUpdating();
                await p.OnAppeared();
                p.EndUpdating();
            }
            (page as ViewModels.IFABPage)?.ShowFAB(true, false);
        }

        /// <summary>Back: a page that can refuse to close is asked first (see Syvatec.Hide).</summary>
        protected override bool OnBackButtonPressed()
        {
            if (!(CurrentPage is ICanCancelClosePage))
                return base.OnBackButtonPressed();
            _ = Syvatec.Hide();
            return true;
        }

        public void Refresh() => FlyoutHeader = string.Join(" ", Leds);
    }

    /// <summary>The text badge of each tab of the shell's tab bar, by index.</summary>
    public static class ShellBadge
    {
        public static Dictionary<int, string> Badges { get; } = new Dictionary<int, string>();

        public static void SetBadge(int shellItemIndex, string text, Color background, Color foreground) => Badges[shellItemIndex] = text;
    }

    public class Grouping<K, T> : List<T>, IGrouping<K, T>
    {
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            if (items != null)
                AddRange(items);
        }

        public K Key { get; }
    }

    /// <summary>Asks the user's code and password and signs in on the server.</summary>
    public class LoginPopupPage : PopupPage
    {
        readonly Entry user = new Entry { StyleId = "User", Placeholder = Forms.Resources.AppResources.User };
        readonly Entry password = new Entry { StyleId = "Password", Placeholder = Forms.Resources.AppResources.Password, IsPassword = true };

        public LoginPopupPage()
        {
            var login = new Button { StyleId = "Login", Text = Forms.Resources.AppResources.Login };
            login.Clicked += async (s, e) => await Login();
            Content = new StackLayout { Children = { user, password, login } };
        }

        public async Task Show()
        {
            if (!PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.PushAsync(this);
        }

        async Task Login()
        {
            if (string.IsNullOrEmpty(user.Text) || string.IsNullOrEmpty(password.Text))
            {
                await Syvatec.DisplayAlert(Forms.Resources.AppResources.UserAndPasswordAreNeeded);
                return;
            }
            var error = await SyvatecService.Login(user.Text, password.Text);
            if (error != null)
            {
                await Syvatec.DisplayAlert(error);
                return;
            }
            password.Text = null;
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
