/*
 * Presents a NotFoundsViewModel in a popup page and handles it through the shared PopupNavigation
 * stack. Show sets the busy flag and pushes the page, and the Appearing handler clears it once the
 * page is shown. Tapping the backdrop grid or the close button pops it, and the action button
 * saves through the view model.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Forms9Patch;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syvatec.Forms.Converters;
using LantaVel.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LantaVel.Forms.Views
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NotFoundsDetailPopup : PopupPage
    {
        public NotFoundsViewModel ViewModel { get; private set; }


                public NotFoundsDetailPopup(NotFoundsViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            // The template is assigned before BindingContext, so the list has it when the bound
            // items arrive.
            ExtraInfo.ItemTemplate = CreateExtraInfoTemplate();
            BindingContext = ViewModel;

                        var tapGestureFadeout = new TapGestureRecognizer();
            tapGestureFadeout.Tapped += async (s, e) =>
            {
                                await Hide();
            };
            MainGrid.GestureRecognizers.Add(tapGestureFadeout);

                        // This empty handler takes taps made inside the frame, which keeps them
                        // from reaching the grid's close gesture.
                        var tapGestureContainer = new TapGestureRecognizer();
            tapGestureContainer.Tapped += (s, e) =>
            {
                            };
            MainFrame.GestureRecognizers.Add(tapGestureContainer);
        }

        public async Task Show()
        {
            ViewModel.IsBusy = true;
                                    await Task.Delay(50);

                        await PopupNavigation.Instance.PushAsync(this, true);
        }

        public async Task Hide()
        {
                        await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Counts every popup on the stack, so this is true whenever any popup is open, not only
        /// this one.
        /// </summary>
        public bool IsOpen => PopupNavigation.Instance.PopupStack.Count > 0;

        private void PopupPage_Appearing(object sender, EventArgs e)
        {
            ViewModel.IsBusy = false;
        }

        private async void ActionButton_Clicked(object sender, EventArgs e)
        {
            // Vibrates only when Save reports success.
            if (await ViewModel.Save())
            {
                Vibration.Vibrate();
            }
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Hide();
        }
    }
}
