/*
 * Drives a stock lookup screen. The user enters a product code or a barcode, Validate decides
 * whether SearchCommand may run, and the search fetches a jsonCheckStocks result from
 * SyvatecService. Assigning ProductStocks rebuilds the first-dimension list through SetDimensions.
 * Selecting a Dimension1 rebuilds the second-dimension list through Refresh, where each entry
 * carries the local stock row and the other stores that still have units to sell. The page is
 * reached by casting Page to CheckStocksPage to toggle the floating button and scroll the
 * first-dimension list, so this view model expects to be paired with that page.
 */
namespace LantaVel.Forms.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::LantaVel.Forms.Resources;
    using Syvatec.Forms.ValidationRules;
    using Syvatec.Forms.ViewModels;
    using global::LantaVel.Forms.Models;
    using global::LantaVel.Forms.Services;
    using global::LantaVel.Forms.Views;
    using Xamarin.Forms;

    public class CheckStocksViewModel : BaseViewModel
    {
        /// <summary>
        /// Re-entry guard for SearchCommand, so a second tap while a search is running is ignored.
        /// </summary>
        private bool working;
        private jsonCheckStocks productStocks;
        private bool isBackLayerRevealed;
        private bool searchIconIsVisible;
        private bool validated;
        private List<Dimension> dimensions1;
        private List<Dimension> dimensions2;
        private Dimension dimension1;

        public Command SearchCommand { get; set; }
        public ValidatableObject<string> ProductCode { get; private set; }
        public ValidatableObject<string> ProductBarcode { get; private set; }
        public jsonCheckStocks ProductStocks
        {
            get => productStocks;
            private set
            {
                productStocks = value;

                // SetDimensions runs before the change notifications, so bindings that react to
                // ProductStocks already see the rebuilt dimension lists.
                SetDimensions();

                OnPropertyChanged("ProductStocks");
                OnPropertyChanged("HasProductStocks");
            }
        }
        public bool HasProductStocks => productStocks != null;




        public CheckStocksViewModel(IPageHasViewModel page) : base(page)
        {
            IsBackLayerRevealed = true;

            ProductCode = new ValidatableObject<string>
            {
                Value = null,
                Label = AppResources.ProductCode
            };
            ProductBarcode = new ValidatableObject<string>
            {
                Value = null,
                Label = AppResources.ProductBarcode
            };
            // Only the barcode gets a GTIN rule; the product code has no rule, and Validate
            // accepts any non-empty code.
            ProductBarcode.Validations.Add(new GTINBarcodeRule<string>
            {
                ValidationMessage = AppResources.BarcodeInvalid
            });

            // The command is enabled only while Validated is true, and Validate must call
            // ChangeCanExecute for the button to pick up a change.
            SearchCommand = new Command(
                execute: async () =>
                {
                    if (working) return;

                    working = true;
                    IsBusy = true;

                    // Yields briefly after IsBusy is set and before the request starts.
                    await Task.Delay(50);

                    await SearchProduct();

                    // working is cleared only after SearchProduct completes, and SearchProduct
                    // clears IsBusy itself.
                    working = false;
                },
                canExecute: () => Validated);

        }


        public async Task SearchProduct()
        {
            IsBusy = true;

            await Task.Delay(50);

            // Null code or barcode values are sent as empty strings, so the service always
            // receives two strings.
            jsonCheckStocks productStocks = await SyvatecService.GetCheckStocks(ProductCode?.Value ?? string.Empty, ProductBarcode?.Value ?? string.Empty);

            // On a result, assigning ProductStocks rebuilds the dimension lists and the back layer
            // is folded away. On no result the stocks are cleared and the back layer keeps its
            // current state.
            if (productStocks != null)
            {
                ProductStocks = productStocks;
                IsBackLayerRevealed = false;
            }
            else
                ProductStocks = null;

            IsBusy = false;
        }

        public bool IsBackLayerRevealed
        {
            get => isBackLayerRevealed;
            set
            {
                SetProperty(ref isBackLayerRevealed, value);

                // The search icon follows the back layer: visible while it is revealed, hidden
                // once a result is shown.
                SearchIconIsVisible = value;
                // After a 200 ms delay the page's floating button is shown or hidden to match. The
                // call is marshalled to the main thread because the continuation is not guaranteed
                // to run on it.
                Task.Delay(200).ContinueWith(f =>
                {
                    Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                    {
                        (Page as CheckStocksPage).ShowFAB(value, true);
                    });
                });
            }
        }
        public bool SearchIconIsVisible
        {
            get => searchIconIsVisible;
            set => SetProperty(ref searchIconIsVisible, value);
        }
        public bool Validated
        {
            get => validated;
            set => SetProperty(ref validated, value);
        }

        public async Task Validate()
        {
            // When IsVisible is false the search is disabled whatever the inputs hold.
            if(!IsVisible)
            {
                Validated = false;
                SearchCommand.ChangeCanExecute();
                return;
            }

            // A filled product code is enough; otherwise the barcode must be non-empty and pass
            // the GTIN rule. The || short-circuits, so the barcode rule is not run when a code is
            // present. For example, code "" with barcode "123" is valid only if the GTIN rule
            // accepts "123".
            Validated = !string.IsNullOrEmpty(ProductCode.Value)
                || (!string.IsNullOrEmpty(ProductBarcode.Value) && await ProductBarcode.Validate());

            SearchCommand.ChangeCanExecute();
        }

        public List<Dimension> Dimensions1
        {
            get => dimensions1;
            set
            {
                // The three HasDimensions1 flags are computed from this list and ProductStocks, so
                // they are announced here whenever the list changes.
                SetProperty(ref dimensions1, value);
                OnPropertyChanged("HasDimensions1");
                OnPropertyChanged("HasDimensions1WithImages");
                OnPropertyChanged("HasDimensions1NoImages");
            }
        }

        public bool HasDimensions1 => Dimensions1 != null && Dimensions1.Count > 0;

        public bool HasDimensions1WithImages => HasDimensions1 && (ProductStocks?.product.HasDimensions1WithImages ?? false);

        /// <summary>
        /// With ProductStocks null the fallback true makes this false, and HasDimensions1WithImages
        /// is false as well, so neither layout shows.
        /// </summary>
        public bool HasDimensions1NoImages => HasDimensions1 && !(ProductStocks?.product.HasDimensions1WithImages ?? true);

        public List<Dimension> Dimensions2
        {
            get => dimensions2;
            set => SetProperty(ref dimensions2, value);
        }

        public Dimension Dimension1
        {
            get => dimension1;
            set
            {
                // The chosen entry's BaseIndex is copied into product.Index, or 0 when the
                // selection is cleared; a selection at position 2 sets Index to 2. ProductStocks
                // is then re-announced so bindings read the new index, and Refresh rebuilds
                // Dimensions2 for the new first-dimension code.
                SetProperty(ref dimension1, value);
                
                if (ProductStocks != null)
                    ProductStocks.product.Index = value?.BaseIndex ?? 0;
                
                OnPropertyChanged("ProductStocks");
                Refresh();
            }
        }


        public void SetDimensions()
        {
            // Builds one Dimension per dimension1_code entry, taking description and image from
            // the parallel arrays only where those arrays are long enough. With codes S, M, L and
            // a single description, M and L get a null description. An entry is Selected when its
            // code equals input_dimension1.
            if (ProductStocks != null && ProductStocks.product.dimension1_code != null && ProductStocks.product.dimension1_code.Length > 0)
            {
                var dimensions1 = new List<Dimension>();

                for (int i = 0; i < ProductStocks.product.dimension1_code.Length; i++)
                    dimensions1.Add(new Dimension
                    {
                        BaseIndex = i,
                        Code = ProductStocks.product.dimension1_code[i],
                        Description = ProductStocks.product.dimension1_description != null && ProductStocks.product.dimension1_description.Length > i ? ProductStocks.product.dimension1_description[i] : null,
                        Image = ProductStocks.product.dimension1_image != null && ProductStocks.product.dimension1_image.Length > i ? ProductStocks.product.dimension1_image[i] : null,
                        Selected = ProductStocks.product.input_dimension1 == ProductStocks.product.dimension1_code[i],
                    });

                Dimensions1 = dimensions1;
                // Assigning Dimension1 already runs Refresh through its setter, and only the first
                // selected entry is used. The page then scrolls the list to that entry.
                Dimension1 = Dimensions1.Where(i => i.Selected).FirstOrDefault();

                if (Dimension1 != null)
                    (Page as CheckStocksPage).Dimension1ScrollTo(Dimension1.BaseIndex);
            }
            else
            {
                Dimensions1 = null;
                Dimension1 = null;
            }

            // Refresh runs again at the end, so Dimensions2 is rebuilt even when the product has
            // no first dimension or none is selected.
            Refresh();
        }
        public void Refresh()
        {
            // Stock rows are matched on dimension1_code against the selected Dimension1 code, or
            // against the empty string when nothing is selected.
            var dimensions2 = new List<Dimension>();
            // A product without second-dimension codes gets a single "-" entry that matches stock
            // rows whose dimension2_code is empty. When ProductStocks is null neither branch runs,
            // and Dimensions2 becomes an empty list.
            if (ProductStocks != null && ProductStocks?.product?.dimension2_code == null || ProductStocks?.product?.dimension2_code.Length == 0)
            {
                // stock is the first local row for this combination. OtherStore wraps every
                // non-local row with tosell above 0 as a Dimension named after its store.
                dimensions2.Add(new Dimension
                {
                    BaseIndex = 0,
                    Code = "-",
                    Description = null,
                    Selected = ProductStocks?.product.input_dimension2 == string.Empty,
                    stock = ProductStocks?.stocks.Where(i => i.local && i.dimension1_code.Equals(Dimension1?.Code ?? string.Empty) && i.dimension2_code.Equals(string.Empty)).FirstOrDefault(),
                    OtherStore = ProductStocks?.stocks
                    .Where(i => !i.local && i.dimension1_code.Equals(Dimension1?.Code ?? string.Empty) && i.dimension2_code.Equals(string.Empty) && i.tosell > 0)
                    .Select(i => new Dimension
                    {
                        Description = i.store_description,
                        stock = i
                    }).ToList()
                });
            }
            else if (ProductStocks != null)
            {
                // One entry per dimension2_code, matched to stock rows by that code, with the same
                // local and other-store split as the single-entry case.
                for (int i = 0; i < ProductStocks.product.dimension2_code.Length; i++)
                {
                    var code = ProductStocks.product.dimension2_code[i];
                    dimensions2.Add(new Dimension
                    {
                        BaseIndex = i,
                        Code = code,
                        Description = ProductStocks.product.dimension2_description != null && ProductStocks.product.dimension2_description.Length > i ? ProductStocks.product.dimension2_description[i] : null,
                        Selected = ProductStocks.product.input_dimension2 == code,
                        stock = ProductStocks.stocks.Where(i => i.local && i.dimension1_code.Equals(Dimension1?.Code ?? string.Empty) && i.dimension2_code.Equals(code)).FirstOrDefault(),
                        OtherStore = ProductStocks.stocks
                        .Where(i => !i.local && i.dimension1_code.Equals(Dimension1?.Code ?? string.Empty) && i.dimension2_code.Equals(code) && i.tosell > 0)
                        .Select(i => new Dimension
                        {
                            Description = i.store_description,
                            stock = i
                        }).ToList()
                    });
                }
            }

            Dimensions2 = dimensions2;
        }
    }
}
