/*
 * Shows a list of not-found records, takes barcodes as MessagingCenter "Barcode" messages and
 * opens a detail popup for a chosen record. Codes come from the reader service started by the FAB,
 * from a typed prompt or from other senders, and each goes to the view model's check, which picks
 * a good or wrong beep. Supervisors open the popup by swiping a row right past the view model's
 * threshold, while other users tap the row. The scanning and isTapped flags drop new input while
 * earlier input is still being handled. CheckIfClose declines the first close request,
 * unsubscribes and hides the page.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Syvatec.Forms;
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LantaVel.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotFoundsPage : ContentPage, ICanCancelClosePage, IPageHasViewModel, IFABPage
    {
        public NotFoundsViewModel ViewModel { get; set; }

        private readonly IBarcodeReaderService service;
        private readonly NotFoundsDetailPopup nfPopup;
        private bool BackButtonPressed;
        /// <summary>
        /// Subscriber key for the "Barcode" subscription. CheckIfClose sets it to null, which also
        /// makes BarcodeSubscription ignore any message still delivered.
        /// </summary>
        private Object obj;

        /// <summary>
        /// Everything the page needs (view model, swipe template, popup, barcode service) is built
        /// here once; the barcode subscription is made each time the page is shown.
        /// </summary>
        public NotFoundsPage()
        {
            obj = new Object();

            this.InitializeComponent();
            BindingContext = this.ViewModel = new NotFoundsViewModel(this);

            // Only supervisors get a right-swipe template. ListView_Swiping also returns early for
            // other users.
            if (ViewModel.IsSupervisor)
            {
                ListView.RightSwipeTemplate = (DataTemplate)Resources["RightSwipeTemplate"];
            }
            else
            {
                ListView.RightSwipeTemplate = null;
            }

            nfPopup = new NotFoundsDetailPopup(ViewModel);

            service = DependencyService.Get<IBarcodeReaderService>();
            BackButtonPressed = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Barcodes are taken only while the page is shown, again after CheckIfClose has closed
            // it. obj is the subscriber key, so the later Unsubscribe with the same obj removes
            // exactly this subscription.
            obj = obj ?? new Object();
            MessagingCenter.Subscribe<object, string>(obj, "Barcode", BarcodeSubscription);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (obj != null)
                MessagingCenter.Unsubscribe<object, string>(obj, "Barcode");
        }
        private bool isTapped = false;
        private bool scanning = false;
        private async void BarcodeSubscription(object sender, String code)
        {
            // Messages are dropped after close, while a previous code is still being checked, and
            // while the detail popup is open.
            if (obj == null) return;
            if (scanning) return;
            if (nfPopup.IsOpen) return;

            // Set before the await so a second code arriving during IsCorrectBarcode is dropped.
            // Each branch below clears it again.
            scanning = true;
            if (!String.IsNullOrEmpty(code))
            {

                if (await ViewModel.IsCorrectBarcode(code))
                {
                    Syvatec.Forms.Syvatec.InvokeOnMainThread((() =>
                #region 
                {
                    Syvatec.Forms.Syvatec.Beep.Play();
                }
                #endregion
                   ));
                    scanning = false;
                }
                else
                {
                    Syvatec.Forms.Syvatec.InvokeOnMainThread((() =>
                #region 
                {
                    Syvatec.Forms.Syvatec.WrongBeep.Play();

                }
                #endregion
                  ));
                    scanning = false;
                    // scanning is already cleared here, so a code that arrives while this alert is
                    // open is handled.
                    if (ViewModel.ErrorMessage != null) await Syvatec.Forms.Syvatec.DisplayAlert(ViewModel.ErrorMessage);
                }


            }
            else
            {
                scanning = false;
            }
        }
        private async void ListView_ItemTapped(Object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {

            if (ViewModel.IsSupervisor) return;
            // Blocks repeated taps until the popup's Show has completed for the current record.
            if (isTapped) return;
            isTapped = true;

            if (e.ItemData is jsonNotfoundsquery nf)
            {
                ViewModel.Current = nf;
                await nfPopup.Show();
                isTapped = false;
            }
        }
        private void ContentPage_Appearing(Object sender, EventArgs e)
        {
        }

        private void ContentPage_Disappearing(Object sender, EventArgs e)
        {
        }
        private bool internal_fab_visible = false;
        /// <summary>
        /// With internal_set true the page records the visibility it wants. An outside call with
        /// internal_set false can always hide the FAB, but can only show it if the page last asked
        /// for it visible. For example, after ShowFAB(false), a call to ShowFAB(true, false)
        /// returns without fading in.
        /// </summary>
        public void ShowFAB(bool visible, bool internal_set = true)
        {
            if (internal_set)
            {
                internal_fab_visible = visible;
            }
            else
            if (visible && !internal_fab_visible)
            {
                return;
            }

            if (visible)
            {
                FAB.FadeTo(1, 200, Easing.Linear);
            }
            else
            {
                FAB.FadeTo(0, 200, Easing.Linear);
            }
        }


        private void FAB_Clicked(object sender, EventArgs e)
        {
            service?.Scan();
        }
        string barcode;
        private async void AddBarcode_Clicked(object sender, EventArgs e)
        {
            // A typed code is sent as a "Barcode" message from SyvatecService.MessageHub, so it
            // takes the same path through BarcodeSubscription as a scanned one.
            barcode = await Syvatec.Forms.Syvatec.DisplayPromptAsync(global::LantaVel.Forms.Resources.AppResources.BarcodeToSearchFor, "");
            if (!string.IsNullOrEmpty(barcode))
                Syvatec.Forms.Syvatec.InvokeOnMainThread(() => MessagingCenter.Send<object, string>(SyvatecService.MessageHub, "Barcode", barcode));
        }

        private void ListView_Swiping(object sender, SwipingEventArgs e)
        {
            if (!ViewModel.IsSupervisor) return;

            if (sender as Syncfusion.ListView.XForms.SfListView == ListView)
            {
                if (e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Right)
                {
                    // Swiping right records whether the offset has reached SwipeWidthAction. A
                    // swipe in any other direction clears the flag, and SwipeEnded reads it.
                    showpopup = e.SwipeOffSet >= ViewModel.SwipeWidthAction;
                    return;
                }
                showpopup = false;
            }
        }

        bool showpopup = false;

        private void ListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            SfListView lv = sender as SfListView;

            if (showpopup)
            {
                showpopup = false;
                // The row is put back before the popup opens for its record.
                lv.ResetSwipe(false);
                ViewModel.Current = (jsonNotfoundsquery)e.ItemData;
                nfPopup.Show();
            }

            // The final swipe offset is limited to 56.
            if (e.SwipeOffset > 56)
            {
                e.SwipeOffset = 56;
            }
        }
        public void ShowPopup(bool show)
        {
            if (show)
                nfPopup.Show();
            else
                nfPopup.Hide();
        }
        private async void PullToRefresh_Refreshing(Object sender, EventArgs args)
        {
            // The spinner stays visible for a fixed two seconds before the refresh starts.
            pullToRefresh.IsRefreshing = true; // Open the view
            await Task.Delay(2000);
            await ViewModel.Refresh(); // Update the contents
            pullToRefresh.IsRefreshing = false; // Close the view
        }

        private void TapGestureRecognizer_Tapped(Object sender, EventArgs e)
        {
            ListView.ResetSwipe(false);
            // The sender is the AbsoluteLayout inside the row template, and its BindingContext is
            // the row's record.
            ViewModel.Current = (jsonNotfoundsquery)(sender as AbsoluteLayout).BindingContext;
            nfPopup.Show();
        }

        public async Task<bool> CheckIfClose()
        {
            if (BackButtonPressed) return true;

            // BackButtonPressed is set on a background task, so a later call returns true only
            // after that task has run. The UI work inside is moved to the main thread, and it
            // unsubscribes before clearing obj because obj is the key.
            Task.Run(() =>
            {
                BackButtonPressed = true;

                Syvatec.Forms.Syvatec.InvokeOnMainThread((async () =>
                {
                    MessagingCenter.Unsubscribe<object, string>(obj, "Barcode");
                    obj = null;
                    await Syvatec.Forms.Syvatec.Hide();
                }));

            });

            return false;
        }

        public async Task OnAppeared()
        {
            // The list is loaded only the first time, while ItemsSource is still null.
            if (ViewModel.ItemsSource == null)
            {
                await ViewModel.Refresh();
            }
            IsEnabled = true;
        }

        public void StartUpdating()
        {
            if (MainGrid != null)
            {
                // Hides the grid during an update. EndUpdating fades it back in over 200 ms.
                MainGrid.Opacity = 0.0;
            }
        }

        public async void EndUpdating()
        {
            if (MainGrid != null)
            {
                await MainGrid.FadeTo(1, 200, Easing.Linear);
            }
        }
    }
}
