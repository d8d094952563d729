/*
 * Shows stock details for one dimension and lets the user look up another dimension by code. The
 * constructor sets a header bound to the supplied search service. It then shows either a not-found
 * view or binds a new CheckStocksPageViewModel built by CreateAndSetupNewPageBindingContext.
 * Entering a code shows a loading popup, clears the current content and passes the code to a quick
 * search service created with RunQueryForDimension as its callback. The view model's delete and
 * update callbacks hide loading and notify the quick search. A popup then follows, whose close can
 * reload a code or pop the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syncfusion.XForms.Buttons;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Services;
using LantaVel.Forms.Services;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LantaVel.Forms.Resources.TextResources;

namespace LantaVel.Forms.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckStocksPage : IPageHasViewModel, ICanCancelClosePage, IFABPage {

        /// <summary>
        /// With every argument null, the constructor takes the not-found branch, so no binding
        /// context is set.
        /// </summary>
        public CheckStocksPage() : this(null, null, null) { }

        /// <summary>
        /// Shared loading popup: shown when a code is entered, and hidden after a query, in the
        /// delete and update callbacks, and when the entry handler fails.
        /// </summary>
        Services.LoadingPopup _loadingService { get; } = Services.LoadingPopup.GetInstance();

        Dimension _cancelRequestDimension;

        AbstractSearchService _searchService;

        public CheckStocksPage(Dimension suppliedDimension,
            List<Dimension> relatedDimensions,
            AbstractSearchService suppliedService) {
            InitializeComponent();

            _searchService = suppliedService;
            // Created before the null check, so the entry handler can still search when the page
            // opened without a dimension.
            quickDimensionSearch = Services.QuickDimensionSearchService.CreateNew(RunQueryForDimension);

            dynamicPageHeader.Content = new Views.CheckStocksPageHeader { HeaderViewModel = suppliedService };

            // Shown while the binding context is built; when there is no dimension, the not-found
            // view replaces it.
            var loadingIndicator = new ActivityIndicator() { IsRunning = true, IsVisible = true };
            loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "PrimaryColor");
            dynamicPageContent.Children.Add(loadingIndicator);

            if (suppliedDimension == null) {
                dynamicPageContent.Children.Clear();
                dynamicPageContent.Children.Add(new BackLayerNotFoundPage());
                return;
            }
            BindingContext = CreateAndSetupNewPageBindingContext(suppliedDimension, relatedDimensions, suppliedService);
        }

        Services.QuickDimensionSearchService quickDimensionSearch;

        void RunQueryForDimension(Dimension d) {
            // Results come back through the out parameters; a null dimension means the code was
            // not found.
            _searchService.QueryDimensionByCode(d.Code, d.UniqueCodeVariables, out var dimension, out var relateddimensions);
            if (dimension == null) {
                // The alert is not awaited, so the loading popup below is hidden while the alert
                // is still open.
                DisplayAlert(NotFound, DimensionCodeDoesnotExist.Replace("{Code}", d.Code), Cancel);

            } else { BindingContext = CreateAndSetupNewPageBindingContext(dimension, relateddimensions, _searchService); }
            // Runs on both branches, so the popup opened by the entry handler is always hidden.
            _loadingService.HideLoading(LoadingPopup.StockStatisticsType);
        }

        /// <summary>
        /// Async void event handler; any exception is caught here and tracked, and the loading
        /// popup is hidden.
        /// </summary>
        async void DimensionEntry_Completed(object sender, EventArgs e) {
            try {

                var d = new Dimension();
                var view = ((Entry)sender);
                // A sender that is not an Entry throws in the cast and lands in the catch; only a
                // null sender reaches this branch.
                if (view == null) {
                    ErrorService.TrackError("failed view is null");
                    return;
                }
                if (view.BindingContext == null) {
                    ErrorService.TrackError("failed entry binding context is null");
                    return;
                }
                var dimStr = view.Text;
                d.Code = dimStr;
                _loadingService.ShowLoading(LoadingPopup.StockStatisticsType);
                // Detaches the old view model before the new search result replaces it.
                BindingContext = null;
                var loadingIndicator = new ActivityIndicator { IsRunning = true, IsVisible = true };
                loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "PrimaryColor");
                dynamicPageContent.Children.Add(loadingIndicator);
                dynamicPageContent.Children.Clear();
                BindingContext = null;
                quickDimensionSearch.Search(d);
            }
            catch (Exception ex) {
                _loadingService.HideLoading(LoadingPopup.StockStatisticsType);
                ErrorService.TrackError("check stock dimension entry failed - ", ex);
            }
        }

        /// <summary>
        /// Both callbacks hide the general loading popup, call HasFinished on the quick search for
        /// the dimension, and reveal the backdrop before showing their popup.
        /// </summary>
        PageViewModel CreateAndSetupNewPageBindingContext(Dimension suppliedDimension,
            List<Dimension> relatedDimensions,
            AbstractSearchService suppliedService) {
            var bindingContext = new CheckStocksPageViewModel(suppliedDimension,
                relatedDimensions,
                suppliedService,
                deleteCompleted: (d, code, error) => {
                    _loadingService.HideLoading(LoadingPopup.GeneralType);
                    quickDimensionSearch.HasFinished(d);
                    BackdropStyle = BackdropStyle.Reveal;
                    // Runs when the delete popup closes: a non-empty code reloads that code,
                    // otherwise the page is popped.
                    void onPopupClosed() {
                        if (!String.IsNullOrEmpty(code)) {
                            RunQueryForDimension(new Dimension{Code = code});
                        } else {
                            // Removing before adding keeps exactly one OnThisPopped subscription,
                            // even if this runs more than once.
                            Popped -= OnThisPopped;
                            Popped += OnThisPopped;
                            Navigation.PopAsync();
                        }
                    }
                    DisplayPopup.Create(Language.Find("Delete"), error, Language.Find("Ok"), result => onPopupClosed());
                },
                updateCompleted: (d, code, error) => {
                    _loadingService.HideLoading(LoadingPopup.GeneralType);
                    quickDimensionSearch.HasFinished(d);
                    BackdropStyle = BackdropStyle.Reveal;
                    // A non-empty error only shows the failure popup; no reload follows.
                    if (!String.IsNullOrEmpty(error)) {
                        DisplayPopup.Create(Language.Find("SaveFailed"), error, Language.Find("Ok"), null);
                        return;
                    }
                    // On success, the page reloads only when a code was returned.
                    DisplayPopup.Create(Language.Find("Update"), Language.Find("StockWasUpdatedSuccessfully"), Language.Find("Ok"), result => {
                        if (!String.IsNullOrEmpty(code)) {
                            RunQueryForDimension(new Dimension{Code = code});
                        }
                    });
                });
            return bindingContext;
        }

        /// <summary>
        /// Does nothing unless the binding context is the stocks view model; failures are tracked,
        /// not thrown.
        /// </summary>
        public new async void CancelOrClose() {
            try {
                if (BindingContext is CheckStocksPageViewModel)
                    ((CheckStocksPageViewModel)BindingContext).DimensionCodeCleanedDown();
            }
            catch (Exception ex) {
                ErrorService.TrackError("check stocks cancel or close failed - ", ex);
            }
        }

        /// <summary>
        /// Always returns false; the view model decides what cancelling does.
        /// </summary>
        public bool CancelOrClosePage() {
            try {
                if (BindingContext is CheckStocksPageViewModel)
                    ((CheckStocksPageViewModel)BindingContext).CancelOrClosePage();
            }            
            catch (Exception ex) {
                ErrorService.TrackError("checFirstBin Stocksage cancel or close failed - ", ex);
            }
            return false;
        }

        async void ColorImage_Clicked(System.Object sender, System.EventArgs e) {
            try {
                // Acts only when a request dimension is held and the backdrop is revealed.
                // Clearing the field afterwards makes a second click do nothing.
                if (_cancelRequestDimension != null && BackdropStyle == BackdropStyle.Reveal) {
                    _cancelRequestDimension.IsSynchronizeRequestDevice = false;
                    ((CheckStocksPageViewModel)BindingContext).SynchronizeRequestDevice();
                    _cancelRequestDimension = null;
                    DisplayPopup.Create(Language.Find("CancelRequest"), Language.Find("HasBeenCancelled"), Language.Find("Ok"), null);
                }
            }
            catch (Exception ex) {
                ErrorService.TrackError("checkstockspage colorImage_Clicked failed - ", ex);
            }
        }

        /// <summary>
        /// Detaches the Popped handler and drops the binding context and content; failures are
        /// shown in an error popup rather than tracked.
        /// </summary>
        public void NullAll() {
            try {
                Popped -= OnThisPopped;
                BindingContext = null;
                dynamicPageContent.Children.Clear();

            }
            catch (Exception ex) {
                Views.ErrorPopup.Show("Null all failed", ex.ToString());
            }
        }

        /// <summary>
        /// Clears the page first, so the handler is detached before popping.
        /// </summary>
        public async Task Close() {
            NullAll();
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Returns true when the user chooses Yes.
        /// </summary>
        public async Task<bool> ConfirmClosePage() => await DisplayAlert(Language.Find("AreYouSureYouWantToReturn"),
            Language.Find("ChangesWillBeNotBeSaved"), Language.Find("Yes"), Language.Find("No"));

        /// <summary>
        /// The caller's message comes first, followed by a space and the not-saved warning.
        /// </summary>
        public async Task<bool> ConfirmClosePage(string message) => await DisplayAlert(Language.Find("NotSaved"), message + " " + Language.Find("ChangesWillBeNotBeSaved"), 
            Language.Find("Yes"), Language.Find("No"));

        /// <summary>
        /// Returning true consumes the hardware back press, so leaving the page goes through the
        /// view model's cancel handling instead.
        /// </summary>
        protected override bool OnBackButtonPressed() {

            CancelOrClosePage();

            return true;
        }

    }
}
