/*
 * Code-behind for a page built from compiled XAML, whose data comes from the picking-list view
 * model held by the locator. The constructor assigns that view model as the page's binding context
 * and then builds the XAML, and the private vm property reads it back with its concrete type.
 */
using System.Runtime.Serialization.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syvatec.Forms;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Models;
using Syvatec.Forms.Services;
using Syvatec.Forms.Views.Popups;
using Syvatec.Forms.StaticHelpers;
using Syvatec.Forms.Views;
using LantaVel.Forms.Resx;
using LantaVel.Forms.ViewModels;
using Syvatec.Forms.Documents.Helpers;
using LantaVel.Forms.HelpersMisc;
using LantaVel.Forms.Models;
using Syncfusion.XForms.ListView;
using Plugin.SimpleAudioPlayer;

using LantaVel.Forms.Helpers;
using LantaVel.Forms.Helpers.WCFHelpers;
using LantaVel.Forms.StaticHelpers;
using LantaVel.Forms.Services;
using LantaVel.Forms.Views;
using Forms9Patch;
using System.Xml.XPath;
using LantaVel.Forms.Models.TransactionDetailDitem;
using Syvatec.Forms.Helpers;

namespace LantaVel.Forms.Views
{
    /// <summary>
    /// Interaction logic for PickingListPageSaveTracking.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickingListPageSaveTracking : ContentPage, IPageHasViewModel, ICanCancelClosePage, IFABPage
    {
        /// <summary>
        /// The as cast gives null rather than throwing if BindingContext holds anything other than
        /// a PickingListViewModel.
        /// </summary>
        private PickingListViewModel vm
        {
            get
            {
                return BindingContext as PickingListViewModel;
            }
        }


        public PickingListPageSaveTracking()
        {
            // The context is set before InitializeComponent, so bindings created while the XAML
            // loads resolve against this view model right away.
            this.BindingContext = ViewModelLocator.Instance.PickingList;

            InitializeComponent();

        }


    }
}
