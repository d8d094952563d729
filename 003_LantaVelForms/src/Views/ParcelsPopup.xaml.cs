/*
 * Shows a popup where the user picks a parcel count, kept between 1 and the view model's
 * MaxParcelsNumber, and then confirms or cancels. Show stores the caller's ManualResetEvent and
 * pushes the page; Hide sets that event and then pops the page. A thread waiting on the event
 * wakes after a button has stored the choice in Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace LantaVel.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParcelsPopup 
    {
        /// <summary>
        /// Set by Show. If Show was never called it stays null, and Hide only pops.
        /// </summary>
        ManualResetEvent resetEvent;
        public PickingListViewModel ViewModel { get; private set; }
        public ParcelsPopup(PickingListViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            BindingContext = ViewModel;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => { };
            MainGrid.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => { };
            MainFrame.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // This is the lower bound: at 1, a tap leaves the count unchanged.
                if (ViewModel.ParcelsNumber > 1)
                {
                    ViewModel.ParcelsNumber--;
                }
            };
            SubQuantity.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // This is the upper bound: with a maximum of 5, a tap at 5 does nothing.
                if (ViewModel.ParcelsNumber < ViewModel.MaxParcelsNumber)
                {
                    ViewModel.ParcelsNumber++;
                }
            };
            AddQuantity.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Returns to the caller before the push completes.
        /// </summary>
        public async void Show(ManualResetEvent reset)
        {

            resetEvent = reset;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this, true);
        }
        public async Task Hide()
        {
            // The event is signalled before the pop animation finishes.
            resetEvent?.Set();
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
        public bool IsOpen
        {
            get
            {
                // Counts every popup on the shared stack, not just this one.
                return Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0;
            }
        }
        void Cancel_Clicked(object sender, EventArgs e)
        {
            // Result is set before Hide runs, so a waiter woken by the event reads the final
            // value.
            Result = false;
            Hide();
        }
        public bool Result { get; set; }

        void Next_Clicked(object sender, EventArgs e)
        {
            Result = true;
            Hide();
        }
    }
}
