/*
 * Manages the products reported as not found in the current store and lets the user mark or clear
 * such a report. Refresh loads the store's active reports, newest first. IsCorrectBarcode looks up
 * a barcode, puts the first match into Current and opens the page popup. Save flips Current's
 * active state on the server, reloads the list and closes the popup. Assigning Current also
 * rebuilds the extra information list and its derived flags.
 */
namespace LantaVel.Forms.ViewModels
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Syvatec.Forms.ViewModels;
    using global::LantaVel.Forms.Models;
    using global::LantaVel.Forms.Services;
    using global::LantaVel.Forms.Views;

    public class NotFoundsViewModel : BaseViewModel
    {
        private jsonNotfoundsquery current;
        private double _swipeWidthAction;
        private bool saving;

        public jsonNotfoundsquery Current
        {
            get => current;
            set
            {
                current = value;

                OnPropertyChanged("Current");
                OnPropertyChanged("ActionText");

                // A null Current, or one without extra_info, leaves extrainfo_Items null, which
                // makes extrainfo_HasItems false and extrainfo_Height 0.
                if (value != null && value.extra_info != null)
                    extrainfo_Items = new ObservableCollection<jsonExtrainfo>(value.extra_info);
                else
                    extrainfo_Items = null;
                OnPropertyChanged("extrainfo_Items");
                OnPropertyChanged("extrainfo_HasItems");
                OnPropertyChanged("extrainfo_Height");
            }
        }

        public string ActionText
        {
            get
            {
                // Shows Add for an inactive record and Remove for an active one, matching the
                // state Save will send; with no Current it returns null.
                if (Current != null)
                {
                    if (!Current.active)
                        return Syvatec.Forms.Resources.AppResources.Add.ToUpper();
                    else
                        return Syvatec.Forms.Resources.AppResources.Remove.ToUpper();
                }

                return null;
            }
        }

        public double SwipeWidthAction
        {
            get => _swipeWidthAction;
            set => SetProperty(ref _swipeWidthAction, value);
        }

        public ObservableCollection<jsonNotfoundsquery> ItemsSource { get; private set; }
        public bool HasItems => ItemsSource?.Count() > 0;
        public ObservableCollection<jsonExtrainfo> extrainfo_Items { get; private set; }
        public bool extrainfo_HasItems => extrainfo_Items?.Count() > 0;
        /// <summary>
        /// Each extra-info row takes 22 units, so three rows give 66; a null or empty list gives 0.
        /// </summary>
        public double extrainfo_Height => (extrainfo_Items?.Count() ?? 0) == 0 ? 0 : (22 * extrainfo_Items.Count);

        public string ErrorMessage { get; private set; }

        public async Task<bool> IsCorrectBarcode(string barcode)
        {
            ErrorMessage = null;

            try
            {
                // Errors are caught and kept in ErrorMessage rather than thrown, and the method
                // returns true only when a matching record was found.
                var notFounds = await SyvatecService.GetProductsNotFound(Syvatec.Forms.Services.SyvatecService.Connection.StoreId, barcode);

                Current = notFounds?.FirstOrDefault();

                if (Current != null)
                {
                    // The popup is opened on the main thread.
                    Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
                    {
                        (Page as NotFoundsPage).ShowPopup(true);
                    });

                    return true;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
            }

            return false;
        }
        public bool IsSupervisor => Syvatec.Forms.Services.SyvatecService.CurrentUser?.StoreOperator?.IsSupervisor ?? false;


        public NotFoundsViewModel(IPageHasViewModel page) : base(page)
        {
            // The swipe action takes two thirds of MaxWidth, for example 240 when MaxWidth is 360.
            SwipeWidthAction = MaxWidth / 1.5;
            Title = Resources.AppResources.ProductsNotFound;
        }

        public async Task Refresh()
        {
            try
            {
                // An empty barcode requests all of the store's records, and only the active ones
                // are kept. Records without dt_not_found fall back to DateTime.MinValue, so they
                // sort last.
                var notFounds = (await SyvatecService.GetProductsNotFound(Syvatec.Forms.Services.SyvatecService.Connection.StoreId, ""))?
                    .Where(i => i.active).OrderByDescending(i => i.dt_not_found ?? DateTime.MinValue).ToList();

                ItemsSource = notFounds != null ? new ObservableCollection<jsonNotfoundsquery>(notFounds) : null;
            }
            catch (Exception e)
            {
                ItemsSource = null;
                await Syvatec.Forms.Syvatec.DisplayAlert(e.Message);
            }

            // ItemsSource has no notifying setter, so both properties are announced here, after
            // success and after failure.
            OnPropertyChanged("ItemsSource");
            OnPropertyChanged("HasItems");
        }
        /// <summary>
        /// Requires Current to be set. The saving flag turns away a second call while one is still
        /// in progress.
        /// </summary>
        public async Task<bool> Save()
        {
            if (saving) return false;
            saving = true;

            IsBusy = true;

            await Task.Delay(50);

            // A record without an id gets a new upper-case GUID, so the server receives an id in
            // every case.
            var jProduct = new JObject
            {
                { "id", string.IsNullOrEmpty(Current.id) ? Guid.NewGuid().ToString().ToUpper() : Current.id },
                { "product_code", Current.productcode },
                { "store_code", Syvatec.Forms.Services.SyvatecService.Connection.StoreCode }
            };


            // Toggles the state: an inactive record is sent with active "Yes" and the time it went
            // missing, an active one with "No" and the time it was recovered.
            if (!Current.active)
            {
                jProduct.Add("active", "Yes");
                jProduct.Add("datetimenotfound", DateTime.Now);
            }
            else
            {
                jProduct.Add("active", "No");
                jProduct.Add("datetimerecovered", DateTime.Now);
            }

            // The service takes a JSON array, so the single record is wrapped in one and sent as a
            // string.
            var jArr = new JArray
            {
                jProduct
            };

            try
            {
                // Refresh runs only after the change is stored, so the list shows the new state
                // before the popup closes.
                await SyvatecService.ModifyProductNotFound(jArr.ToString());

                await Refresh();

                (Page as NotFoundsPage).ShowPopup(false);

                IsBusy = false;
                saving = false;
                return true;
            }
            catch (Exception e)
            {
                // On failure the popup stays open, an alert shows the message and the method
                // returns false.
                IsBusy = false;
                await Syvatec.Forms.Syvatec.DisplayAlert("Syvatec exception: " + e.Message);
            }

            saving = false;

            return false;
        }
    }
}
