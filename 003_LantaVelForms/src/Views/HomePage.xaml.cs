/*
 * The home tab page of a Xamarin.Forms Shell app: it keeps the user behind a login popup and sends
 * scanned or typed codes to the picking list search. The constructor creates the view model and
 * subscribes to three message hub topics: login state, barcode enabling and incoming barcodes. The
 * enableBarcode flag is shared by these handlers. Login sets it, the enable message sets it from
 * whether home is uncovered, and barcodes pass on only while it and IsLogged are both true.
 * Appearing and Show both open the login popup when no user is known.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using LantaVel.Forms.ViewModels;
using Syvatec.Forms.Services;
using Syvatec.Forms.Views;
using LantaVel.Forms.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LantaVel.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage, Syvatec.Forms.Views.IHomePage, Syvatec.Forms.ViewModels.IFABPage
    {
        /// <summary>
        /// Bound to the home element, this view model holds the IsLogged, IsBusy, IsVisible and
        /// Updating state the handlers share.
        /// </summary>
        public HomeViewModel ViewModel { get; private set; }
        private readonly IBarcodeReaderService service;
        private readonly LoginPopupPage _loginPopup;
        /// <summary>
        /// A static flag: when it is set, the next Appearing rebuilds the title view once and then
        /// clears the flag.
        /// </summary>
        public static bool RefreshTitleView { get; set; }
        private bool enableBarcode;
        private bool internal_fab_visible;

        #region Constructor
        public HomePage()
        {
            InitializeComponent();

            home.BindingContext = ViewModel = new HomeViewModel();
            service = DependencyService.Get<IBarcodeReaderService>();
            _loginPopup = new LoginPopupPage();

            // enableBarcode is set whatever the logged value is, because the barcode handler also
            // checks IsLogged. Setup loading and the AfterLoading actions run only when logged in
            // and not disconnected.
            MessagingCenter.Subscribe<object, bool>(SyvatecService.MessageHub, "IsLogged", async (sender, logged) =>
            {
                ViewModel.IsLogged = logged;
                enableBarcode = true;
                ShowFAB(true);
                if (logged && Syvatec.Forms.Syvatec.IsConnected != Syvatec.Forms.Syvatec.NetworkAccessEnum.Disconnected)
                {
                    Models.jsonGetrasetup.Load();
                    // The AfterLoading actions run through the helper with parallelism limited to
                    // two and FailImmediately off. They are awaited, so the picking list setup
                    // below starts after them.
                    await Syvatec.Forms.Helpers.SyvatecHelpers.ForEachAsync(Syvatec.Forms.Syvatec.AfterLoading, async (i) => await i.Invoke(), new Syvatec.Forms.Helpers.AsyncParallelOptions { FailImmediately = false, MaxDegreeOfParallelism = 2 });

                    LantaVel.PickingListsPage?.EngageSetup();
                }
            });

            MessagingCenter.Subscribe<object>(SyvatecService.MessageHub, "EnableBarcode", sender =>
            {
                // Home counts as uncovered only on the home route with nothing on top of the
                // navigation, modal or popup stacks. LastOrDefault gives null for an empty stack.
                if (Flyout.TabBars.CurrentItem.Route == "home" && Shell.Current.Navigation.NavigationStack.LastOrDefault() == null && Shell.Current.Navigation.ModalStack.LastOrDefault() == null && PopupNavigation.Instance.PopupStack.LastOrDefault() == null)
                {
                    ViewModel.IsVisible = true;
                    enableBarcode = true;
                }
                else
                {
                    ViewModel.IsVisible = false;
                    enableBarcode = false;
                }
            });

            MessagingCenter.Subscribe<object, string>(SyvatecService.MessageHub, "Barcode", async (sender, code) =>
            {
                // Codes that arrive while scanning is disabled or the user is logged out are
                // dropped without notice.
                if (enableBarcode && ViewModel.IsLogged)
                {
                    ViewModel.IsBusy = true;
                    // The short delay gives the busy state a chance to render before the scanned code
                    // goes to the picking list search, as a typed one does.
                    await System.Threading.Tasks.Task.Delay(50);
                    LantaVel.PickingListsPage?.SetSearch(code);
                }
            });
        }
        #endregion

        #region Methods
        public void ShowFAB(bool visible, bool internal_set = true)
        {
            // With internal_set false the call changes nothing.
            if (internal_set)
            {
                internal_fab_visible = visible;
            }
        }

        public async System.Threading.Tasks.Task Show()
        {
            // If home is already current, the page pops to root with animation. From another tab
            // it pops without animation and then switches to the home route.
            if (Flyout.TabBars.CurrentItem.Route == "home")
            {
                Flyout.ForceNavigateToRoot = true;
                await Shell.Current.Navigation.PopToRootAsync(true);
            }
            else
            {
                Flyout.ForceNavigateToRoot = true;
                await Shell.Current.Navigation.PopToRootAsync(false);
                await Shell.Current.GoToAsync("//main/home", false);
            }

            // The popup opens only when IsLogged is false and no UserInfo exists.
            if (!ViewModel.IsLogged)
            {
                if (SyvatecService.UserInfo == null)
                {
                    ShowFAB(false);
                    await _loginPopup.Show();
                }
            }
        }

        public void SetTitleView()
        {
            Label title = new Label { Style = (Style)Syvatec.Forms.Syvatec.App.Resources["TITLEHOME"] };
            title.SetBinding(Label.TextProperty, "Title");

            StackLayout titleview = new StackLayout { Style = (Style)Syvatec.Forms.Syvatec.App.Resources["TITLEVIEWHOME"], Children = { title } };

            // The styled title stack is wrapped in a plain outer stack before it is set as the
            // Shell title view.
            StackLayout titleview_layout = new StackLayout { Children = { titleview } };
            Shell.SetTitleView(this, titleview_layout);
        }
        #endregion

        #region Event Handlers
        private async void ContentPage_Appearing(object sender, EventArgs e)
        {
            Shell.SetBackgroundColor(this, (Color)Syvatec.Forms.Syvatec.App.Resources["SurfacePrimary"]);
            Shell.SetForegroundColor(this, (Color)Syvatec.Forms.Syvatec.App.Resources["OnSurfacePrimary"]);
            Shell.SetTitleColor(this, (Color)Syvatec.Forms.Syvatec.App.Resources["OnSurfacePrimary"]);

            if (RefreshTitleView)
            {
                RefreshTitleView = false;
                // The old title view is cleared before a new one is built.
                Shell.SetTitleView(this, null);
                SetTitleView();
            }

            if (!ViewModel.IsLogged && SyvatecService.UserInfo == null)
            {
                ViewModel.IsBusy = true;
                await System.Threading.Tasks.Task.Delay(50);
                ShowFAB(false);
                await _loginPopup.Show();
            }
            else
            {
                // A known UserInfo marks the page logged in even if no login message came.
                ViewModel.IsLogged = true;
                DependencyService.Get<ISoftKeyboard>().Hide();
            }
        }

        private async void Entry_Completed(object sender, EventArgs e)
        {
            var entry = (Entry)sender;
            entry.Unfocus();

            // Empty text is ignored. Text is cleared after it is forwarded, so the next entry
            // starts blank.
            if (!string.IsNullOrEmpty(entry.Text))
            {
                ViewModel.IsBusy = true;
                await System.Threading.Tasks.Task.Delay(50);
                LantaVel.PickingListsPage?.SetSearch(entry.Text);
                entry.Text = null;
            }
        }

        private void SfButton_Clicked(object sender, EventArgs e)
        {
            if (!ViewModel.IsBusy)
            {
                // Scans are ignored while busy. The service is null when no platform
                // implementation is registered.
                service?.Scan();
            }
        }
        #endregion

        public bool Updating
        {
            get
            {
                return ViewModel.Updating;
            }
            set
            {
                // The setter posts to the main thread, so a read right after a set can still
                // return the old value. IsBusy follows Updating.
                Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                {
                    ViewModel.IsBusy = value;
                    ViewModel.Updating = value;
                });
            }
        }
    }
}
