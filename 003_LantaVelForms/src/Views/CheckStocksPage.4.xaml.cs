/*
 * Builds this page's XAML-defined content in the constructor, then calls SetupForFAB.
 */
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LantaVel.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckStocksPage : IPageHasViewModel, ICanCancelClosePage, IFABPage
    {
        public CheckStocksPage()
        {
            InitializeComponent();
            // Called after InitializeComponent, so the XAML-created content already exists when it
            // runs.
            SetupForFAB();
        }
    }
}
