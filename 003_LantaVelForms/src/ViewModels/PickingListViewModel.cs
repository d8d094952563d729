/*
 * Drives the screen for picking one list: each scanned code is matched to a detail line, counted
 * against the requested quantity, and the line is re-ranked so recently touched lines show at the
 * top. Scans come in through IsCorrectBarcode, which resolves the code through the Barcodes index,
 * the setup's auxiliary products or a gift card lookup, then hands the chosen line to AddBarcode.
 * AddBarcode, SubBarcode, ResetQta and ClosePartialQta all change the running totals, the shared
 * sequence counter and close_status, then call Refresh to rebuild ItemsSource. Closing the list is
 * allowed only once every non-auxiliary line is closed or fully picked. Confirm and Save then post
 * JSON to the service.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Syvatec.Forms;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.Services;
using LantaVel.Forms.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LantaVel.Forms.ViewModels {
	/// <summary>
	/// State is kept per instance, but the constructor also publishes the newest instance through
	/// the static ViewModel, which ClosePickingCommand uses for the parcel count.
	/// </summary>
	public class PickingListViewModel : BaseViewModel {
		/// <summary>
		/// Set by each constructor call, so it refers to the most recently built screen.
		/// </summary>
		static public PickingListViewModel ViewModel { get; private set; } = null;

		public ICommand NotFoundCommand { get; set; }

		/// <summary>
		/// Filled only as a side effect of NotFoundCommand's can-execute check, which copies the
		/// checked item's text here.
		/// </summary>
		private string _notFoundText = null;
		public string NotFoundText {
			get { return _notFoundText; }
		}

		private double _swipeWidthAction;
		public double SwipeWidthAction {
			get { return _swipeWidthAction; }
			set { SetProperty(ref _swipeWidthAction, value); }
		}

		/// <summary>
		/// Changing Root also raises the two gift message flags, since both are computed from
		/// Root.giftmessage.
		/// </summary>
		private Models.jsonPickinglist root = null;
		public Models.jsonPickinglist Root {
			get { return root; }
			private set {
				SetProperty(ref root, value);
				OnPropertyChanged(nameof(NoGiftMessage));
				OnPropertyChanged(nameof(HasGiftMessage));
			}
		}

		/// <summary>
		/// The detail line that AddBarcode, SubBarcode, ResetQta and ClosePartialQta act on.
		/// SubBarcode reads it without a null check, so it must be set first.
		/// </summary>
		private Models.jsonPickinglistdetail current = null;
		public Models.jsonPickinglistdetail Current {
			get { return current; }
			set {
				current = value;
				OnPropertyChanged(nameof(Current));
			}
		}

		private bool closeGift = false;
		public bool CloseGift {
			get { return closeGift; }
			set {
				SetProperty(ref closeGift, value);
				OnPropertyChanged(nameof(IsGift));
			}
		}
		/// <summary>
		/// True only when the list is marked as a gift and the user has not dismissed it through
		/// CloseGift.
		/// </summary>
		public bool IsGift {
			get { return !closeGift && Root.isgift; }
		}
		public bool HasGiftMessage {
			get { return !string.IsNullOrEmpty(Root?.giftmessage); }
		}

		public bool NoGiftMessage {
			get { return string.IsNullOrEmpty(Root?.giftmessage); }
		}

		private bool current_info_visibled = false;
		public bool CurrentInfoVisibled {
			get { return current_info_visibled; }
			set {
				current_info_visibled = value;
				OnPropertyChanged(nameof(CurrentInfoVisibled));
			}
		}

		/// <summary>
		/// Replaced with a new collection on every Refresh rather than edited in place.
		/// </summary>
		public ObservableCollection<Models.IMasterDetailPicking> ItemsSource { get; private set; }

		private string _bannerText;
		public string BannerText {
			get { return _bannerText; }
			set { SetProperty(ref _bannerText, value); }
		}

		/// <summary>
		/// Maps each barcode to every detail line carrying it, because one code can appear on
		/// several lines. Only lines present at construction are indexed, so auxiliary lines added
		/// later are found through Setup.AuxProducts instead.
		/// </summary>
		Dictionary<string, List<Models.jsonPickinglistdetail>> Barcodes { get; } = new Dictionary<string, List<Models.jsonPickinglistdetail>>();
		/// <summary>
		/// Codes accepted in this session, newest first.
		/// </summary>
		public ObservableCollection<string> BarcodeSequence { get; } = new ObservableCollection<string>();

		public bool TotalVisibled {
			get { return BarcodeSequence.Count > 0; }
		}

		/// <summary>
		/// Counts units added or removed in this session. It starts at zero even if lines already
		/// carry allocated quantities.
		/// </summary>
		int total_quantity = 0;
		float total_amount = .0f;
		/// <summary>
		/// The singular text is used only for exactly one unit, so 0 and 2 both get the plural
		/// form.
		/// </summary>
		public string TotalQuantity {
			get { return total_quantity == 1 ? string.Format(Syvatec.Forms.Resources.AppResources.Total__item_, total_quantity) : string.Format(Syvatec.Forms.Resources.AppResources.Total__items_, total_quantity); }
		}

		readonly string currency;
		public string TotalAmount {
			get { return $"{currency} {total_amount}"; }
		}

		/// <summary>
		/// Next stamp handed out when a line is touched. Refresh sorts product lines by descending
		/// sequence, so a higher stamp moves a line up.
		/// </summary>
		long sequence;

		public string ErrorMessage { get; private set; }

		/// <summary>
		/// Removes one unit from Current. It returns false when nothing is allocated, or when the
		/// user declines to reopen a line that was closed short.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> SubBarcode() {
			var item = Current;
			if (item.quantityallocated > 0) {
				if (item.close_status == 1 && !item.isauxproduct) {
					if (!await Syvatec.Forms.Syvatec.DisplayAlert(String.Format(Resources.AppResources.TheItem_HasAlreadyBeenClosedWithQuantitiesNotFound, item.productdescription), Syvatec.Forms.Resources.AppResources.Reopen))
						return false;
				}
				// Any unit change reopens the line, including one that was fully picked (status
				// 3).
				item.close_status = 0;
				total_quantity--;
				if (item.price != null)
					total_amount -= item.price.value;
				item.quantityallocated--;
				item.sequence = sequence++;
				// Flashed units never exceed allocated ones. With 3 allocated and 3 flashed,
				// removing one leaves 2 and 2. With 3 allocated and 1 flashed, it leaves 2 and 1.
				if (item.quantityallocated < item.quantityflashed)
					item.quantityflashed--;
				if (item.giftcardcodes != null && item.giftcardcodes.Length > 0 && item.isgiftcard) {
					var list = item.giftcardcodes.ToList();
					list.RemoveAt(list.Count - 1);
					item.giftcardcodes = list.ToArray();
				}
				// An auxiliary line that drops to zero is removed from the list entirely, and the
				// detail popup closes with it.
				if (item.isauxproduct && item.quantityallocated == 0) {
					root.products = root.products.Except(new Models.jsonPickinglistdetail[] { item }).ToArray();
					Refresh();
					Current = null;
					(Page as Views.PickingListPage)?.HideDetailPopup();
				}
				OnPropertyChanged(nameof(BarcodeSequence));
				OnPropertyChanged(nameof(TotalQuantity));
				OnPropertyChanged(nameof(TotalAmount));
				OnPropertyChanged(nameof(TotalVisibled));
				// ChangeCanExecute is raised on the main thread so the bound close button can
				// re-query whether closing is allowed.
				Syvatec.Forms.Syvatec.InvokeOnMainThread(() => ((Command)ClosePickingCommand).ChangeCanExecute());
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFound));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFoundText));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.subEnabled));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.addEnabled));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.meta));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.subtitle));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.check));
				Refresh();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds a unit to Current through the full overload, with no gift card code.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> AddBarcode() {
			return await AddBarcode(Current);
		}
		/// <summary>
		/// Adds one unit to item and makes it Current. It fails without ErrorMessage when the user
		/// declines to reopen the line, and with ErrorMessage when a gift card code is missing or
		/// the requested quantity would be exceeded.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> AddBarcode(Models.jsonPickinglistdetail item, string giftcardcode = null) {
			if (Current != item) Current = item;
			// Auxiliary lines have no upper limit. For others, requested 2 with 1 allocated
			// passes, since 1+1 <= 2. With 2 already allocated it fails, since 3 > 2.
			if (item.quantityallocated + 1 <= item.quantityrequested || item.isauxproduct) {
				if (item.close_status == 1 && !item.isauxproduct) {
					if (!await Syvatec.Forms.Syvatec.DisplayAlert(String.Format(Resources.AppResources.TheItem_HasAlreadyBeenClosedWithQuantitiesNotFound, item.productdescription), Syvatec.Forms.Resources.AppResources.Reopen))
						return false;
				}
				// A gift card line only counts a unit together with its code, and the code list
				// grows by one per unit.
				if (item.isgiftcard) {
					if (!string.IsNullOrEmpty(giftcardcode)) {
						var list = item.giftcardcodes?.ToList() ?? new List<string>();
						list.Add(giftcardcode);
						item.giftcardcodes = list.ToArray();
					} else {
						ErrorMessage = Syvatec.Forms.Resources.AppResources.WarningInCaseOfGiftCardItIsNecessaryToScanTheCode;
						return false;
					}
				}
				item.close_status = 0;
				total_quantity++;
				if (item.price != null)
					total_amount += item.price.value;

				item.quantityallocated++;
				item.sequence = sequence++;
				// When a line reaches its requested quantity it is marked 3 and its stamp drops by
				// 1000. For example, stamp 1005 becomes 5, which sorts below the untouched lines
				// that start at 1000 or above.
				if (item.quantityallocated == item.quantityrequested && !item.isauxproduct) {
					item.sequence -= 1000;
					item.close_status = 3;
				}
				// Closing is weighed again on each unit: a fully picked line may allow it, a reopened
				// one blocks it.
				Syvatec.Forms.Syvatec.InvokeOnMainThread(() => ((Command)ClosePickingCommand).ChangeCanExecute());
				OnPropertyChanged(nameof(TotalQuantity));
				OnPropertyChanged(nameof(TotalAmount));
				OnPropertyChanged(nameof(TotalVisibled));

				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFound));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFoundText));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.subEnabled));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.addEnabled));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.meta));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.subtitle));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.check));
				item.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.checkcolor));
				Refresh();
				return true;
			}
			ErrorMessage = string.Format(Syvatec.Forms.Resources.AppResources.RequiredAmountOf_Exceeded, item.productdescription);
			return false;
		}

		/// <summary>
		/// Resolves a scanned code and adds a unit. It tries three sources in order: a product
		/// barcode, an auxiliary product barcode, and finally a gift card code when the list has
		/// gift card lines. ErrorMessage is reset first, so a false result with no message means
		/// the user cancelled.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> IsCorrectBarcode(string barcode) {
			ErrorMessage = null;
			if (Barcodes.ContainsKey(barcode)) {
				// Among lines sharing the code, the first still-open line wins. If none is open,
				// the last one is used, so AddBarcode can offer to reopen it.
				var item = Barcodes[barcode].Where(i => i.close_status == 0).FirstOrDefault() ?? Barcodes[barcode].Last();
				if (await AddBarcode(item)) {
					// Flashed units are counted only after AddBarcode has accepted the unit.
					item.quantityflashed++;
					BarcodeSequence.Insert(0, barcode);
					OnPropertyChanged(nameof(BarcodeSequence));
					return true;
				}
				return false;
			} else if (LantaVel.Setup.AuxProducts?.Where(i => i.barcodes.Where(j => j.code == barcode).Any()).Any() is true) {
				//Si cerco un prodotto ausiliario da quelli visibili e non ci sono abbglimenti nel carrello, segnalo un errore
				if (root.products.Where(i => !i.isauxproduct).Sum(i => i.quantityallocated) == 0) {
					ErrorMessage = Resources.AppResources.YouMustConfirm_;
					return false;
				}
				// The first auxiliary product carrying the code is reused if the list already has
				// a line with its product code. Otherwise a new line is copied from it.
				var product = LantaVel.Setup.AuxProducts.Where(i => i.barcodes.Where(j => j.code == barcode).Any()).First();
				var item_aux = root.products.Where(i => i.productcode == product.productcode).FirstOrDefault();
				if (item_aux == null) {
					item_aux = new Models.jsonPickinglistdetail {
						brand = product.brand,
						product = product.product,
						productcode = product.productcode,
						productdescription = product.productdescription,
						size = product.size,
						pickinglineid = product.pickinglineid,
						isauxproduct = product.isauxproduct,
						color = product.color,
						image_url = product.image_url,
						supplierproductcode = product.supplierproductcode,
						price = product.price,
						quantityrequested = product.quantityrequested,
						quantityallocated = product.quantityallocated,
						quantityflashed = product.quantityflashed,
						quantityshipped = product.quantityshipped,
						status = product.status,
						isgiftcard = product.isgiftcard,
						barcodes = product.barcodes,
						giftcardcodes = product.giftcardcodes,
						extra_info = product.extra_info,
					};
					// The array is rebuilt with the new line and Refresh is called so it shows
					// before the unit is added.
					root.products = root.products.Append(item_aux).ToArray();
					Refresh();
				}
				if (await AddBarcode(item_aux)) {
					item_aux.quantityflashed++;
					BarcodeSequence.Insert(0, barcode);
					OnPropertyChanged(nameof(BarcodeSequence));
					return true;
				}
				return false;
			} else if (HasGiftCard) {
				//Cerco il codice prodotto dal codice sulla gift card
				try {
					// The service maps the gift card code to a product barcode. Any exception from
					// it is turned into ErrorMessage below.
					var product_barcode = await SyvatecService.GiftCardQuery(Root.pickinglist, barcode);
					if (!string.IsNullOrEmpty(product_barcode) && Barcodes.ContainsKey(product_barcode)) {
						// Rejects a card code already stored on any line sharing that product
						// barcode. The card code itself is kept on the line, while the product
						// barcode goes into BarcodeSequence.
						if (Barcodes[product_barcode].Select(i => i.giftcardcodes ?? new string[0]).SelectMany(i => i).Where(i => i != null && i.Equals(barcode)).Any()) {
							ErrorMessage = string.Format(Syvatec.Forms.Resources.AppResources.GiftCard_AlreadyRead, barcode);
							return false;
						} else {
							var item = Barcodes[product_barcode].Where(i => i.close_status == 0).FirstOrDefault() ?? Barcodes[product_barcode].Last();
							if (await AddBarcode(item, barcode)) {
								BarcodeSequence.Insert(0, product_barcode);
								OnPropertyChanged(nameof(BarcodeSequence));
								return true;
							}
							return false;
						}
					} else {
						return false;
					}
				} catch (Exception e) {
					ErrorMessage = e.Message;
					return false;
				}
			} else {
				ErrorMessage = string.Format(Syvatec.Forms.Resources.AppResources.Barcode_NotFound, barcode);
				return false;
			}
		}

		public bool AuthorizedIconVisible { get; set; }

		public bool StoreIconVisible { get; set; }

		public bool HubIconVisible { get; set; }
		public bool ReadyIconVisible { get; set; }
		public bool CreditIconVisible { get; set; }
		public bool HomeIconVisible { get; set; }
		/// <summary>
		/// Null when there is no dscode, which hides the store row.
		/// </summary>
		public string StoreInfo {
			get {
				if (!string.IsNullOrEmpty(Root.dscode))
					return $"{Root.dscode} - {Root.dscity}";
                else
					return null;
			}
		}

		public bool StoreInfoVisible {
			get { return !string.IsNullOrEmpty(StoreInfo); }
		}

		/// <summary>
		/// Trim keeps a missing first name or surname from leaving a stray space. When both are
		/// empty the name is hidden.
		/// </summary>
		public string CustomerName {
			get { return $"{Root.cname} {Root.csurname}".Trim(); }
		}

		public bool CustomerNameVisible {
			get { return !string.IsNullOrEmpty(CustomerName); }
		}

		Models.jsonPickinglistmaster master = null;

		public ICommand ClosePickingCommand { get; }
		public ICommand ConfirmPickingCommand { get; }

		public bool Saving { get; set; } = false;
		public bool HasGiftCard { get; private set; } = false;

		/// <summary>
		/// Sets up derived state from the list. It picks the currency, sets icon flags from the
		/// delivery method, indexes barcodes, assigns initial stamps and builds the three commands.
		/// </summary>
		public PickingListViewModel(IPageHasViewModel page, Models.jsonPickinglistmaster master, Models.jsonPickinglist root) : base(page) {
			// Swipe actions get two thirds of the base MaxWidth.
			SwipeWidthAction = MaxWidth / 1.5;
			ViewModel = this;
			Root = root;
			this.master = master;

			total_quantity = 0;
			total_amount = .0f;
			// Currency comes from the first product's price, and stays unset when it has none.
			if (root.products != null)
				currency = root.products.FirstOrDefault()?.price?.currency;
			else if (root.associatedpls.Length > 0)
				currency = root.associatedpls.FirstOrDefault()?.products?.FirstOrDefault()?.price?.currency;
			else
				currency = String.Empty;
			BarcodeSequence.Clear();
			// Delivery methods other than 1 and 2 leave every icon flag false.
			switch (root.deliverymethod) {
			//INTERMEDIARY STORE
			case 1:
				HomeIconVisible = false;
				HubIconVisible = !string.IsNullOrEmpty(root.destinationstore);
				AuthorizedIconVisible = false;
				StoreIconVisible = false;

				// The ready and credit icons show only when no destination store sends the order
				// on to a hub. The credit icon also needs a paymentstatus other than 1.
				ReadyIconVisible = !HubIconVisible;
				CreditIconVisible = !HubIconVisible && root.paymentstatus != 1;
				break;
			//HOME DELIVERY
			case 2:
				HubIconVisible = !string.IsNullOrEmpty(root.destinationstore);
				AuthorizedIconVisible = !HubIconVisible;
				HomeIconVisible = false;
				StoreIconVisible = false;
				ReadyIconVisible = false;
				CreditIconVisible = !HubIconVisible && root.paymentstatus != 1;
				break;
			}
			if (root.products != null) {
				HasGiftCard = root.products.Where(i => i.isgiftcard).Any();
				// Initial stamps count down from 1000 + N. With 3 products, they get 1002, 1001
				// and 1000, so the original order is kept under descending sort.
				sequence = 1000 + root.products.Length;
				//Creo un dizionario di barcode per ricerca rapida
				Barcodes.Clear();
				foreach (var i in root.products) {
					i.sequence = --sequence;
					// Negative allocated quantities from the server are clamped to zero.
					if (i.quantityallocated < 0)
						i.quantityallocated = 0;
					foreach (var j in i.barcodes) {
						if (!Barcodes.ContainsKey(j.code))
							Barcodes.Add(j.code, new List<Models.jsonPickinglistdetail>());
						Barcodes[j.code].Add(i);
					}
				}
				// Reset so the next touched line gets 1000 + N, above every initial stamp.
				sequence = 1000 + root.products.Length;
			}

			// Saving blocks repeat taps. It is cleared only by the error callback, so after a
			// successful confirm the command stays inert.
			ConfirmPickingCommand = new Command(async () => {
				if (Saving) return;
				// Lists with status 10 skip the confirmation prompt.
				if (Root.status == 10 || await Syvatec.Forms.Syvatec.DisplayAlert(Resources.AppResources.ConfirmCustomerCollect, Syvatec.Forms.Resources.AppResources.Yes, Syvatec.Forms.Resources.AppResources.No)) {
					Saving = true;
					IsBusy = true;
					// Yields briefly after IsBusy is set, before the request starts.
					await Task.Delay(50);
					await Confirm(async () => {
						await Syvatec.Forms.Syvatec.Hide();
						IsBusy = false;
					}, () => {
						IsBusy = false;
						Saving = false;
					});
				}
			}, () => {
				return !Saving;
			});
			// Saves the picked quantities. The same Saving guard applies.
			ClosePickingCommand = new Command(async () => {
				if (Saving) return;
				Saving = true;
				// The parcel count is asked for only when the setup flag is on, the order is home
				// delivery and there is no hub. The popup opens only if more than one unit is
				// allocated, and cancelling it releases Saving.
				if (LantaVel.Setup.send_parcels_number is true && root.deliverymethod ==2 && !HubIconVisible) {
					ViewModel.ParcelsNumber = 1;
					if (ViewModel.MaxParcelsNumber > 1 && !await (Page as PickingListPage).ShowParcelsPopup()) {
						Saving = false;
						return;
					}
				}
				IsBusy = true;
				await Task.Delay(50);
				await Save(async () => {
					await Syvatec.Forms.Syvatec.Hide();
					IsBusy = false;
				}, () => {
					IsBusy = false;
					Saving = false;
				});
			}, () => {
				// close_status & 1 is 1 for statuses 1 and 3 and 0 for status 0. So closing is
				// allowed when every non-auxiliary line is closed short or fully picked. For
				// example, statuses 3, 1, 0 sum to 2 against 3 lines, which disables it.
				return !Saving && Root.products.Where(i => !i.isauxproduct).Sum(i => i.close_status & 1) == Root.products.Where(i => !i.isauxproduct).Count();
			});

			// Closes the tapped line short and vibrates.
			NotFoundCommand = new Command<Models.jsonPickinglistdetail>((item) => {
				if (item != null) {
					Current = item;
					ClosePartialQta();
					Vibration.Vibrate();
				}
			}, (item) => {
				// The can-execute check also publishes the item's notFoundText, so it runs for its
				// side effect as well as for its result.
				_notFoundText = item?.notFoundText;
				OnPropertyChanged(nameof(NotFoundText));
				return item?.notFound ?? false;
			});
			Refresh();
		}

		/// <summary>
		/// Product lists are shown flat by descending stamp. Otherwise the associated lists become
		/// headers, with the products of any open one listed right after it.
		/// </summary>
		public void Refresh() {
			//Ordino per sequence
			if (Root.products != null) {
				var res = Root.products.OrderByDescending(i => i.sequence);
				ItemsSource = new ObservableCollection<Models.IMasterDetailPicking>(res);
			} else {
				// Headers are ordered by internal_sequence, then date. With lists A (open, 2
				// products) and B, A gets 1000, its products 1001 and 1002, and B gets 2000.
				var items = Root.associatedpls.OrderBy(i => i.internal_sequence).ThenBy(i => i.date);
				long sequence = 1000;
				var details = new List<Models.IMasterDetailPicking>();
				foreach (var i in items) {
					i.sequence = sequence;
					if (i.is_open) {
						foreach (var j in i.products) {
							details.Add(j);
							j.sequence = ++sequence;
						}
					}
					// Each header advances the base by 1000 from its own stamp, whether or not it
					// was open.
					sequence = i.sequence + 1000;
				}
				// The headers and details are merged and sorted ascending, so each list's products
				// follow their header.
				var res = items.Union(details).OrderBy(i => i.sequence);
				ItemsSource = new ObservableCollection<Models.IMasterDetailPicking>(res);
			}
			OnPropertyChanged(nameof(ItemsSource));
		}
		/// <summary>
		/// Marks only the matching associated list as open and all others as closed. Refresh reads
		/// is_open to decide whose products are listed.
		/// </summary>
		public void ShowDetail(Models.jsonAssociatedpl item) {
			foreach (var i in ItemsSource) {
				if (i is Models.jsonAssociatedpl pl) {
					pl.is_open = pl.pickinglist == item.pickinglist;
				}
			}
		}

		/// <summary>
		/// Posts a status change. Status 10 sends doc_source pl with status backtoshelf, and any
		/// other status sends adddoc with confirmed.
		/// </summary>
		async System.Threading.Tasks.Task Confirm(Action action, Action error) {
			var body = new JObject();
			body.Add("external_ref", Root.plcode);
			body.Add("confirmation_number", Root.pickinglist);
			body.Add("doc_source", Root.status == 10 ? "pl" : "adddoc");
			body.Add("status", Root.status == 10 ? "backtoshelf" : "confirmed");
			try {
				await SyvatecService.UpdatePLStatus(body.ToString(), (result) => {
					// On success the master entry leaves the shared list, the caller's action
					// runs, and "NewPL" is broadcast. Failures reported by the service go to the
					// error callback.
					if (result) {
						LantaVel.PickingListItems.Remove(master);
						action.Invoke();
						MessagingCenter.Send<object>(Syvatec.Forms.Services.SyvatecService.MessageHub, "NewPL");
					}
				}, error);
			} catch (Exception e) {
				// A thrown exception also runs the error callback, then shows its message, both on
				// the main thread.
				Syvatec.Forms.Syvatec.InvokeOnMainThread(async () => {
					error.Invoke();
					await Syvatec.Forms.Syvatec.DisplayAlert(AppInfo.Name, e.Message, Syvatec.Forms.Resources.AppResources.Done);
				});
			}
		}

		Color addColor;
		public Color ParcelsNumberAddColor {
			get => addColor;
			set {
				SetProperty(ref addColor, value);
			}
		}
		Color subColor;
		public Color ParcelsNumberSubColor {
			get => subColor;
			set {
				SetProperty(ref subColor, value);
			}
		}

		/// <summary>
		/// Setting the count recolours the buttons. The minus button looks disabled at 1, and the
		/// plus button at MaxParcelsNumber. The value itself is not clamped here.
		/// </summary>
		int parcelsNumber = 1;
		public int ParcelsNumber {
			get => parcelsNumber;
			set {
				SetProperty(ref parcelsNumber, value);
				if (parcelsNumber == 1) {
					ParcelsNumberSubColor = (Color)Syvatec.Forms.Syvatec.App.Resources["OnSurface_Disabled"];
				} else {
					ParcelsNumberSubColor = (Color)Syvatec.Forms.Syvatec.App.Resources["Primary"];
				}
				if (parcelsNumber == MaxParcelsNumber) {
					ParcelsNumberAddColor = (Color)Syvatec.Forms.Syvatec.App.Resources["OnSurface_Disabled"];
				} else {
					ParcelsNumberAddColor = (Color)Syvatec.Forms.Syvatec.App.Resources["Primary"];
				}
			}
		}
		/// <summary>
		/// One parcel per allocated non-auxiliary unit at most. For example, lines with 2 and 1
		/// allocated give 3.
		/// </summary>
		public int MaxParcelsNumber {
			get => root.products.Where(i => !i.isauxproduct).Sum(i => i.quantityallocated);
		}

		/// <summary>
		/// Posts the picked quantities and the parcel count.
		/// </summary>
		async System.Threading.Tasks.Task Save(Action action, Action error) {
			var body = new JObject();
			body.Add("pickinglist", Root.pickinglist);
			body.Add("order", Root.order);
			body.Add("parcelsnumber", parcelsNumber);

			// True when any non-auxiliary line has units allocated.
			var containsAux = root.products.Where(i => !i.isauxproduct).Sum(i => i.quantityallocated) > 0;
			var _products = new JArray();
			foreach (var item in Root.products) {
				// Lines holding gift card codes are always sent, with their codes.
				if (item.giftcardcodes?.Length > 0) {
					var i = new JObject();
					i.Add("product", item.product);
					i.Add("pickinglineid", item.pickinglineid);
					i.Add("quantityrequested", item.quantityrequested);
					i.Add("quantityallocated", item.quantityallocated);
					i.Add("giftcardcodes", new JArray(item.giftcardcodes));
					_products.Add(i);
				} else if (!item.isauxproduct | containsAux) {
					var o = new JObject();
					o.Add("product", item.product);
					o.Add("pickinglineid", item.pickinglineid);
					o.Add("isauxproduct", item.isauxproduct);
					o.Add("quantityrequested", item.quantityrequested);
					o.Add("quantityallocated", item.quantityallocated);
					o.Add("quantityflashed", item.quantityflashed);
					_products.Add(o);
				}
			}
			body.Add("products", _products);
			try {
				await SyvatecService.SavePickingList(body.ToString(), (result) => {
					if (result) {
						LantaVel.PickingListItems.Remove(master);
						action.Invoke();
						MessagingCenter.Send<object>(Syvatec.Forms.Services.SyvatecService.MessageHub, "NewPL");
					}
				}, error);
			} catch (Exception e) {
				Syvatec.Forms.Syvatec.InvokeOnMainThread(async () => {
					error.Invoke();
					await Syvatec.Forms.Syvatec.DisplayAlert(AppInfo.Name, e.Message, Syvatec.Forms.Resources.AppResources.Done);
				});
			}
		}

		/// <summary>
		/// Clears Current's allocation. With price 10 and 3 allocated, the total quantity falls by
		/// 3 and the amount by 30.
		/// </summary>
		public void ResetQta() {
			if (Current != null) {
				// Resetting takes the line's units out of the running totals, drops its flashed units
				// and gift card codes, stamps a fresh top sequence and reopens the line; the scan
				// history is left unchanged.
				total_quantity -= Current.quantityallocated;
				if (Current.price != null)
					total_amount -= Current.price.value * Current.quantityallocated;
				Current.quantityallocated = 0;
				Current.quantityflashed = 0;
				Current.giftcardcodes = null;
				OnPropertyChanged(nameof(TotalQuantity));
				OnPropertyChanged(nameof(TotalAmount));
				Current.sequence = sequence++;
				Current.close_status = 0;
				Syvatec.Forms.Syvatec.InvokeOnMainThread(() => ((Command)ClosePickingCommand).ChangeCanExecute());
				OnPropertyChanged(nameof(Current));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFound));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFoundText));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.subEnabled));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.addEnabled));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.check));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.checkcolor));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.meta));
				Refresh();
			}
		}
		/// <summary>
		/// Closes Current short. A line already at its requested quantity is left as it is, and
		/// only its bindings are refreshed.
		/// </summary>
		public void ClosePartialQta() {
			if (Current != null) {
				if (Current.quantityallocated != Current.quantityrequested) {
					// The stamp is taken from the counter and lowered by 1000, which sinks the
					// line among the finished ones. Status 1 then counts as closed for
					// ClosePickingCommand.
					Current.sequence = sequence++ - 1000;
					Current.close_status = 1;
					Syvatec.Forms.Syvatec.InvokeOnMainThread(() => ((Command)ClosePickingCommand).ChangeCanExecute());
				}
				OnPropertyChanged(nameof(Current));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFound));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.notFoundText));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.subEnabled));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.addEnabled));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.check));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.checkcolor));
				Current.OnPropertyChanged(nameof(Models.jsonPickinglistdetail.meta));
				Refresh();
			}
		}

		/// <summary>
		/// Raises a rotation change on this view model. The item argument is not read.
		/// </summary>
		public void OnPropertyChanged(Models.jsonAssociatedpl item) {
			OnPropertyChanged(nameof(Models.jsonAssociatedpl.rotation));
		}
	}
}
