/*
 * Sets up bindings in code that tie the page's list, pull-to-refresh and floating action button to
 * its view model. Each binding names a property with no explicit source, so it resolves against
 * whatever BindingContext the page receives.
 */
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using LantaVel.Forms.ViewModels;
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;

namespace LantaVel.Forms.Views
{
    public partial class NotFoundsPage : ContentPage, ICanCancelClosePage, IPageHasViewModel, IFABPage
    {
        public NotFoundsPage()
        {
            // Must run first so that ListView, pullToRefresh and FAB exist before any binding is
            // attached.
            InitializeComponent();

            // Swiping list items is allowed only while IsSupervisor is true.
            ListView.SetBinding(SfListView.AllowSwipingProperty, nameof(NotFoundsViewModel.IsSupervisor));
            ListView.SetBinding(IsVisibleProperty, nameof(NotFoundsViewModel.HasItems));
            pullToRefresh.SetBinding(IsVisibleProperty, nameof(NotFoundsViewModel.HasItems));
            ListView.SetBinding(SfListView.ItemsSourceProperty, new Binding(nameof(NotFoundsViewModel.ItemsSource), BindingMode.TwoWay));
            ListView.SetBinding(SfListView.SwipeOffsetProperty, new Binding(nameof(NotFoundsViewModel.SwipeWidthAction), BindingMode.TwoWay));
            // The button shows for supervisors but is usable only when a barcode reader is
            // available.
            FAB.SetBinding(IsVisibleProperty, nameof(NotFoundsViewModel.IsSupervisor));
            FAB.SetBinding(IsEnabledProperty, nameof(NotFoundsViewModel.BarcodeReaderAvailable));
        }
    }
}
