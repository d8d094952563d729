/*
 * Drives a stock-check page: while it is shown, codes passed to the app-wide listener arrive in
 * HandleSearch, which puts their numeric-only form in the product code field and has the shared
 * ProductImagePanVM search and load that product. A short or unchanged code more than 30 seconds
 * after App.LastCodeDetect clears the display instead. The floating button is set up by prepareFab
 * on each appearance. CanCancelClose reports whether the shown product matches the last searched
 * code and no entry field has focus.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Forms9Patch;

using Syvatec.Forms.Resources;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Services;
using Syvatec.Forms.Helpers;

using LantaVel.Forms.Resources;
using LantaVel.Forms.ViewModels;
using LantaVel.Forms.Services;

namespace LantaVel.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckStocksPage : Syncfusion.XForms.Backdrop.SfBackdropPage, 
		IPageHasViewModel, ICanCancelClosePage, IFABPage
    {
		/// <summary>
		/// Shared by the search, resize and disappearing handlers; it is created with the page, so
		/// it is not null in them.
		/// </summary>
		ProductImagePanVM productImagePanVM = new ProductImagePanVM();
		FABSnackView fabSnackView;

		public CheckStocksPage()
        {
#pragma warning disable CS0612 // Type or member is obsolete
            InitializeComponent();
#pragma warning restore CS0612 // Type or member is obsolete

            MainGrid.AddSubView(new GenericProductView(), hostingRow:0, hostingColumn: 1, setBindingContext: true);

            if (Device.RuntimePlatform == Device.iOS)
                bFAB.Margin = new Thickness(0, 100);

            chipsDimensions1.SelectionIndicatorSettings = null;
            chipsDimensions1.SelectionMode = Syncfusion.XForms.Buttons.SelectionMode.Single;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Scans are routed here only while the page is shown; OnDisappearing clears the
            // listener again.
            App.ActiveListener = HandleSearch;
            // Low-performance devices pass 100 to SetFocus, all others 500.
            if (Vibe.Current.IsLowPerformance)
                ecProductCode.SetFocus(100);
            else
                ecProductCode.SetFocus(500);

			// The overlay is added on the first appearance only.
			if (fabSnackView == null)
				MainGrid.AddSubView(fabSnackView = new FABSnackView(), hostingRow: 0, hostingColumn: 1, setBindingContext: true);
			// Any argument other than "reset" selects the check button setup.
			prepareFab("check");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // View sizes are recomputed after every layout size change.
            productImagePanVM.UpdateViewSizes();
        }

        protected override void OnDisappearing()
        {
            if (productImagePanVM != null)
                productImagePanVM.OnDisappearing();

            base.OnDisappearing();
            App.ActiveListener = null;
        }

        void HandleSearch(Looper sender, string code)
        {
            if (IsVisible)
            {
                // A null code stays null and is compared as is. A code whose numeric form already
                // fills the field skips the search and falls through to the idle check below.
                if ((code == null ? null : App.GetOnlyNumbericCode(code)) != ecProductCode.Text)
                {
                    // The length is counted before normalizing, so a four-character code with
                    // letters still searches. A code such as "12" only clears the page, and only
                    // after the timeout.
                    if ((code ?? "").Count() > 3)
                    {
                        // The field is filled with the numeric-only form, which the Text check above
                        // compares, so a rescan of the same code skips a second search.
                        code = App.GetOnlyNumbericCode(code);
                        ecProductCode.Text = code;
                        // The saved code is set on the main thread and later compared in
                        // CanCancelClose.
                        Device.BeginInvokeOnMainThread(() => savedCode = code);

                        // A reset after the idle timeout detached the chip group; it is put back.
                        scrollDimensions1.Content = chipsDimensions1;
                        productImagePanVM.SearchAndLoadProduct(code);
                    }
                    else if (DateTime.Now > App.LastCodeDetect + new TimeSpan(0, 0, 30))
                    {
                        productImagePanVM.ResetAll();
                        ecProductCode.Text = "";
                        ecProductBarcode.Text = "";
                        colorsCarousel.ItemsSource = null;
                        chipsDimensions1.ItemsSource = null;
                        // The chip group is also detached from its ScrollView here, until the next
                        // product search puts it back.
                        scrollDimensions1.Content = null;
                        chipsDimensions1.IsVisible = false;
                    }
                }
                else if (DateTime.Now > App.LastCodeDetect + new TimeSpan(0, 0, 30))
                {
                    // Only the view model and chips are reset here; the field text is kept.
                    if (ecProductCode.Text != "")
                    {
                        productImagePanVM.ResetAll();
                        chipsDimensions1.IsVisible = false;
                    }
                }
            }
        }

		private void prepareFab(string activeFAButton)
		{
			// If the button already shows the close image, it gets a command whose CanExecute is
			// always false, so it stays inert.
			if (activeFAButton == "reset")
			{
				if (bFAB.ImageSource?.ToString() == TaskManager.CloseImageSource.ToString())
				{
					bFAB.Command = new Command(() => { }, () => false);
				}
				else
				{
					bFAB.Command = ResetButtonCommand;
					bFAB.IsEnabled = true;
					bFAB.ImageSource = TaskManager.ResetImageSource;
                    if (bFAB.ImageSource.ToString() == "LantaVel.Forms.kantaCheckAndList.png")
                        bFAB.ImageSource = new FileImageSource { File = "ic_chevron.png" };
                }
				if (Device.RuntimePlatform == Device.Android)
				{
					bFAB.FontFamily = "MI";
					bFAB.Text = "\ue10c";
				}
			}
			else
			{
				bFAB.Command = CheckButtonCommand;
				bFAB.IsEnabled = true;
				bFAB.ImageSource = TaskManager.CheckImageSource;
                if (bFAB.ImageSource.ToString() == "LantaVel.Forms.ic_chevron.png")
                    bFAB.ImageSource = new FileImageSource { File = "kantaCheckAndList.png" };
                if (Device.RuntimePlatform == Device.Android)
				{
					bFAB.FontFamily = "fa-light";
					bFAB.Text = "\uf00c";
				}
			}

		}

        string savedCode = "";

        /// <summary>
        /// No product gives a null ProductCode. That never equals savedCode, which starts empty and
        /// is only set to codes of four or more characters, so the result is then false.
        /// </summary>
        public bool CanCancelClose()
        {
            return !ecProductCode.IsFocused && !ecProductBarcode.IsFocused && 
                (savedCode == productImagePanVM.Product?.ProductCode);           
        }
    }
}
