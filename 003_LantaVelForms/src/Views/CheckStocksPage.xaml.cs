/*
 * Runs a stock-lookup backdrop page where a product code is typed into entry fields or arrives as
 * a "Barcode" message while the page is visible, and both routes end in the view model's
 * SearchProduct. The page hands itself to the view model it creates, and its public update, FAB
 * and scroll methods are not called from within the page itself. Dimension selection is kept on
 * the Dimension items' Selected flags, which the page clears and sets so one item stays marked. On
 * iOS the main grid's height is computed from the display size instead of using the safe area.
 */
using Forms9Patch;
using System;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Backdrop;
using Syncfusion.XForms.Buttons;
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Views;
using LantaVel.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static Syvatec.Forms.Syvatec;

namespace LantaVel.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckStocksPage : SfBackdropPage, IPageHasViewModel, ICanCancelClosePage, IFABPage
    {
        public CheckStocksViewModel ViewModel { get; set; }
        private readonly IBarcodeReaderService service;
        /// <summary>
        /// Guards BarcodeSubscription so a code arriving while a search is still awaited is
        /// dropped, not queued.
        /// </summary>
        private bool reading = false;
        private object obj;

        public CheckStocksPage()
        {
            obj = new object();
            // Runs before InitializeComponent, so it removes a toolbar item that exists before the
            // XAML loads; on an empty collection RemoveAt throws.
            ToolbarItems.RemoveAt(0);

            InitializeComponent();

            BindingContext = ViewModel = new CheckStocksViewModel(this);
            
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                On<iOS>().SetUseSafeArea(false);

                var displayInfo = DeviceDisplay.MainDisplayInfo;
                // Pixels divided by density give device-independent units; for example 2436 / 3 =
                // 812, and with a top inset of 44 the grid gets 812 - 104 - 44 = 664.
                var height = displayInfo.Height / displayInfo.Density;

                MainGrid.HeightRequest = height - 104 - ViewModel.iOS_SafeAreaInset.Top;
            }

            service = DependencyService.Get<IBarcodeReaderService>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Barcodes are taken only while the page is shown. The subscriber key is the private
            // object rather than the page, so only code holding this same object can unsubscribe it.
            MessagingCenter.Subscribe<object, string>(obj, "Barcode", BarcodeSubscription);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<object, string>(obj, "Barcode");
        }

        public void StartUpdating()
        {
            // Flipping the flag and flipping it back leaves it as it was but passes through both
            // states, e.g. true becomes false, then true again.
            if(ViewModel.IsBackLayerRevealed)
            {
                ViewModel.IsBackLayerRevealed = false;
                ViewModel.IsBackLayerRevealed = true;
            }
            else
            {
                ViewModel.IsBackLayerRevealed = true;
                ViewModel.IsBackLayerRevealed = false;
            }

            if(MainGrid != null)
            {
                // The grid stays invisible until EndUpdating fades it back to full opacity over
                // 200 ms.
                MainGrid.Opacity = 0f;
            }
        }

        public async Task OnAppeared() { }

        public async void EndUpdating()
        {
            if (MainGrid != null)
            {
                await MainGrid.FadeTo(1, 200, Easing.Linear);
            }
        }

        public async Task<bool> CheckIfClose()
        {
            return true;
        }

        private bool internal_fab_visible = false;
        /// <summary>
        /// An internal call records the wanted visibility, while an external call can always hide
        /// the button but shows it only if the last internal call asked for it; internal
        /// ShowFAB(false) followed by external ShowFAB(true) returns early.
        /// </summary>
        public void ShowFAB(bool visible, bool internal_set = true)
        {
            if(internal_set)
            {
                internal_fab_visible = visible;
            }
            else
            {
                if(visible && !internal_fab_visible)
                {
                    return;
                }
            }

            if (!visible)
            {
                bFAB.FadeTo(0, 200, Easing.Linear);
            }
            else
            {
                // The fade-in starts 300 ms later, and the continuation is marshalled back to the
                // main thread before touching the button.
                Task.Delay(300).ContinueWith(f =>
                {
                    InvokeOnMainThread(() =>
                    {
                        bFAB.FadeTo(1, 200, Easing.Linear);
                    });
                });
            }
        }

        private void bFAB_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<ISoftKeyboard>().Hide();
            Scan();
        }

        public void Scan()
        {
            // If no barcode reader implementation is registered, service is null and nothing
            // happens.
            service?.Scan();
        }

        private async void BarcodeSubscription(object sender, string code)
        {
            if (!reading)
            {
                reading = true;

                // The scanned code overwrites any typed barcode before the search runs.
                ViewModel.ProductBarcode.Value = code;
                await ViewModel.SearchProduct();

                reading = false;
            }
        }

        private async void ecProductBarcode_Completed(object sender, EventArgs e)
        {
            // Pressing Completed on an empty field does not start a search.
            if (!string.IsNullOrEmpty(ViewModel.ProductBarcode.Value))
            {
                await ViewModel.SearchProduct();
            }
        }

        private async void ecProductBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Validation runs on every keystroke, not only when the entry is completed.
            await ViewModel.Validate();
        }

        private async void ecProductCode_Completed(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(ViewModel.ProductCode.Value))
            {
                await ViewModel.SearchProduct();
            }
        }

        private async void ecProductCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            await ViewModel.Validate();
        }

        private void chipsDimensions1_SelectionChanged(object sender, Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs e)
        {
            ViewModel.Refresh();
        }

        private void ColorImage_Clicked(object sender, EventArgs e)
        {
            if(sender is SfButton btn)
            {
                var dim = btn.BindingContext as ViewModels.Dimension;

                if (dim != null)
                {
                    // The previously selected item is cleared first; tapping the already selected
                    // colour clears it and sets it again, so it remains selected.
                    var selected = ViewModel.Dimensions1?.Where(i => i != null && i.Selected).FirstOrDefault();
                    if (selected != null)
                    {
                        selected.Selected = false;
                    }
                    dim.Selected = true;
                    ViewModel.Dimension1 = dim;
                }
            }
        }

        public async void Dimension1ScrollTo(int index)
        {
            var chips = this.chipsDimensions1.GetChips();
            if (chips != null && chips.Count > 0)
            {
                // The chips before the target are summed as measured text width plus 32 each, and
                // the strip scrolls so the target starts half of MaxImageWidth from the left; with
                // MaxImageWidth 300 and two earlier chips of text width 60, 184 - 150 scrolls to
                // 34, while a sum of 150 or less does not scroll.
                var scrollWidth = ViewModel.MaxImageWidth / 2f;
                var itemsWidth = 0.0;
                for (int i = 0; i < index; i++)
                {
                    itemsWidth += DependencyService.Get<ITextMeterService>().MeasureTextSize(chips[i].Text, 24, 14) + 32;
                }

                if (itemsWidth > scrollWidth)
                {
                    await scrollDimensions1.ScrollToAsync(itemsWidth - scrollWidth, 0, false);
                }
            }
        }

        private void SfListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var data = e.ItemData as ViewModels.Dimension;
            // Only dimensions stocked in another store expand or collapse when tapped.
            if (data != null && data.HasOtherStore)
            {
                data.ShowOther = !data.ShowOther;
            }
        }
    }
}
