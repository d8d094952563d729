/*
 * Shows a picking item's details as a modal popup over a shared PickingListViewModel, and turns
 * taps and clicks into calls on that view model, with a vibration when a call reports success.
 * Show pushes the page onto the global popup stack and clears the remembered barcode, and Hide
 * pops the top popup. LantaVel.Setup.barcode_mandatory decides whether adding quantity first needs
 * a typed barcode that matches one of the current item's codes. A busy flag shared by the
 * background tap and the close button keeps overlapping taps from popping twice.
 */
using Forms9Patch;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Syvatec.Forms;
using Syvatec.Forms.Resources;
using LantaVel.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LantaVel.Forms.Models;

namespace LantaVel.Forms.Views
{
    //https://github.com/rotorgames/Rg.Plugins.Popup

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPopup : PopupPage
    {
        /// <summary>
        /// The same instance becomes the BindingContext, so the XAML bindings and the handlers
        /// below share one state.
        /// </summary>
        public PickingListViewModel ViewModel { get; private set; }

        public DetailPopup(PickingListViewModel viewModel)
        {
            ViewModel = viewModel;

            InitializeComponent();
            // Set after InitializeComponent, because ExtraInfo exists only once the XAML is
            // loaded.
            ExtraInfo.ItemTemplate = new DataTemplate(CreateExtraInfoCell);

            BindingContext = this.ViewModel;

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Tapping outside the frame closes the popup, and taps that arrive while Hide is still
            // awaiting return at once.
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                if (busy)
                    return;

                busy = true;
                await Hide();
                busy = false;
            };
            MainGrid.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
            };
            MainFrame.GestureRecognizers.Add(tapGestureRecognizer);
        }

        bool busy = false;

        // ### Metodi :: disponibili ###

        public async Task Show()
        {
            await PopupNavigation.Instance.PushAsync(this, true);
            // Cleared after the push, so each showing starts with no confirmed barcode and mode 1
            // asks again.
            _requestBarcode = string.Empty;
        }

        /// <summary>
        /// The count check makes a call with no popup open do nothing.
        /// </summary>
        public async Task Hide()
        {
            // Controlliamo che non sia già chiuso
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Counts every popup on the global stack, so it is true when any popup is open, not only
        /// this one.
        /// </summary>
        public bool IsOpen => PopupNavigation.Instance.PopupStack.Count > 0;

        private void PopupPage_Disappearing(object sender, EventArgs e)
        {
        }

        private void PopupPage_Appearing(object sender, EventArgs e)
        {
        }

        private void SfButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.ClosePartialQta();

            Vibration.Vibrate();

            ViewModel.CurrentInfoVisibled = false;
        }

        async void SubButton_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.Current != null)
            {
                if (await ViewModel.SubBarcode())
                {
                    Vibration.Vibrate();
                }
            }
        }
        /// <summary>
        /// Returns the typed code only when it exactly equals a code in ViewModel.Current.barcodes.
        /// An empty entry returns empty with no alert, and an unknown code shows Barcode_NotFound
        /// and returns empty.
        /// </summary>
        private async Task<string> RequestBarcode()
        {
            _requestBarcode = await Syvatec.Forms.Syvatec.DisplayPromptAsync(AppResources.InsertBarcode,"");
            if (!string.IsNullOrEmpty(_requestBarcode))
            {
                if (ViewModel.Current.barcodes.Any(i => i.code.Equals(_requestBarcode)))
                { 
                    return _requestBarcode; 
                }
                else
                {
                    await Syvatec.Forms.Syvatec.DisplayAlert(string.Format(AppResources.Barcode_NotFound, _requestBarcode));
                    _requestBarcode = string.Empty;
                }
            }
            return _requestBarcode;
        }

        /// <summary>
        /// Last accepted barcode; empty means none has been confirmed since Show.
        /// </summary>
        string _requestBarcode = string.Empty;

        async void AddButton_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.Current != null)
            {
                // Mode 0 adds without asking, mode 1 asks once per showing and reuses the accepted
                // code, and mode 2 asks on every tap, while other values do nothing. With mode 1,
                // the first tap prompts and adds if the code matches, and later taps add directly.
                switch (LantaVel.Setup.barcode_mandatory)
                {
                    case 0:
                        if (await ViewModel.AddBarcode())// controlla anche se permetti qta su prod senza codice
                        {
                            Vibration.Vibrate();
                        }
                        break;

                    case 1:
                        if(string.IsNullOrEmpty(_requestBarcode))
                        {
                            _requestBarcode = await RequestBarcode();
                            if (!string.IsNullOrEmpty(_requestBarcode))
                            {
                                if (await ViewModel.AddBarcode())
                                {
                                    Vibration.Vibrate();
                                }
                            }
                        }
                        else
                        {
                            if (await ViewModel.AddBarcode())
                            {
                                Vibration.Vibrate();
                            }
                        }
                        break;

                    case 2:
                        _requestBarcode = await RequestBarcode();
                        if (!string.IsNullOrEmpty(_requestBarcode))
                        {
                            if (await ViewModel.AddBarcode())
                            {
                                Vibration.Vibrate();
                            }
                        }

                        break;
                    default:
                        break;
                }
                return;


            }
        }

        /// <summary>
        /// Uses the same guard as the background tap, so a double click issues a single Hide.
        /// </summary>
        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            if (busy)
                return;

            busy = true;
            await Hide();
            busy = false;
        }

    }
}
