/*
 * Code-behind for a picking-list screen. It builds the list with a generated item template and a
 * swipe template, binds a PickingListViewModel, and subscribes to "Barcode" messages from
 * MessagingCenter. Scanned codes are checked by the view model, followed by a beep or an error
 * alert. Taps open a detail popup, and swipes past the view model's threshold run NotFoundCommand.
 * Closing is decided in CheckIfClose, which unlocks the picking list, unsubscribes and hides the
 * page.
 */
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syvatec.Forms;
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.Services;
using LantaVel.Forms.Resources;
using LantaVel.Forms.ViewModels;
using FFImageLoading.Forms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LantaVel.Forms.Models;

namespace LantaVel.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickingListPage : ContentPage, ICanCancelClosePage, IPageHasViewModel, IFABPage
	{
		public PickingListViewModel ViewModel { get; set; }

		readonly IBarcodeReaderService service;

		readonly DetailPopup detailPopup;
		readonly ParcelsPopup parcelsPopup;

		/// <summary>
		/// Subscriber key for the "Barcode" message; set to null once unsubscribed, which makes
		/// BarcodeSubscription drop any later codes.
		/// </summary>
		object obj;

		bool BackButtonPressed;
		bool busy;
		bool internal_fab_visible = false;

		/// <summary>
		/// Lets only one barcode be checked at a time; each path clears it before any alert is
		/// awaited.
		/// </summary>
		bool scanning = false;
		bool delete = false;

		public PickingListPage(jsonPickinglistmaster master, jsonPickinglist pl)
		{
			obj = new object();
			InitializeComponent();
			ListView.ItemTemplate = new DataTemplate(() => new cm { parentValues = new object[] { this }, root = this }.LoadDataTemplate());
			ListView.RightSwipeTemplate = ActionTemplate;
			BindingContext = ViewModel = new PickingListViewModel(this, master, pl);
			detailPopup = new DetailPopup(ViewModel);

			parcelsPopup = new ParcelsPopup(ViewModel);

			service = DependencyService.Get<IBarcodeReaderService>();

			var ClosedGiftTap = new TapGestureRecognizer();
			ClosedGiftTap.Tapped += delegate
			{
				ViewModel.CloseGift = false;
			};
			ClosedGift.GestureRecognizers.Add(ClosedGiftTap);

			BackButtonPressed = false;
			MessagingCenter.Subscribe<object, string>(obj, "Barcode", BarcodeSubscription);
		}

		async void BarcodeSubscription(object sender, string code)
		{
			if (obj is null || scanning) { return; }

			scanning = true;
			if (!string.IsNullOrEmpty(code))
			{
				if (await ViewModel.IsCorrectBarcode(code))
				{
					Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
					{
						Syvatec.Forms.Syvatec.Beep.Play();
					});
					scanning = false;
					return;
				}
				else
				{
					Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
					{
						Syvatec.Forms.Syvatec.WrongBeep.Play();
					});
					scanning = false;
					if (!(ViewModel.ErrorMessage is null))
					{
						await Syvatec.Forms.Syvatec.DisplayAlert(ViewModel.ErrorMessage);
					}
				}
			}
			else
			{
				scanning = false;
			}
		}

		public async Task<bool> ShowParcelsPopup()
		{
			// On the main thread, the call re-enters itself on a worker thread, because the
			// WaitOne below would otherwise block the thread that must show the popup.
			if (MainThread.IsMainThread)
			{
				return await Task.Run(async () => await ShowParcelsPopup());
			}

			bool result = false;
			
			using (ManualResetEvent reset = new ManualResetEvent(false))
			{
				// The popup is shown on the main thread with the reset event. The worker blocks
				// until the popup signals the event, then reads its Result.
				await Task.Run(() =>
				{
					Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
					{
						parcelsPopup.Show(reset);
					});

					reset.WaitOne();
					result = parcelsPopup.Result;
				});

				return result;
			}
		}

		/// <summary>
		/// Returns true only once a background decision has set BackButtonPressed. Otherwise it
		/// starts that decision and returns false at once, and the task may later hide the page
		/// itself.
		/// </summary>
		public async Task<bool> CheckIfClose()
		{
			if (BackButtonPressed)
			{
				return true;
			}

			_ = Task.Run(async () =>
			{
				if (ViewModel.Saving)
				{
					BackButtonPressed = true;

					Services.SyvatecService.UnLock(ViewModel.Root.pickinglist);

					Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
					{
						if (!(obj is null))
						{
							MessagingCenter.Unsubscribe<object, string>(obj, "Barcode");
						}
						obj = null;
						await Syvatec.Forms.Syvatec.Hide();
					});
					return;
				}
				else if (ViewModel.CurrentInfoVisibled)
				{
					// While the info panel is open, back only closes that panel.
					ViewModel.CurrentInfoVisibled = false;
					BackButtonPressed = false;
					return;
				}
				else
				{
					// Counts products whose close_status has bit 1 set. For statuses 0, 2 and 4
					// the sum is 0, so closing is allowed with no prompt; a 3 makes it 1, and the
					// user is asked to discard.
					bool allowed = ViewModel.Root.products.Sum(i => i.close_status & 1) == 0;

					if (!allowed)
					{
						allowed = await Syvatec.Forms.Syvatec.DisplayAlert(string.Format(AppResources.WouldYouLikeToDiscardTheChangesToThePickingList_, ViewModel.Root.plcode), Syvatec.Forms.Resources.AppResources.Discard);
					}

					if (allowed)
					{
						BackButtonPressed = true;

						Services.SyvatecService.UnLock(ViewModel.Root.pickinglist);

						Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
						{
							if (!(obj is null))
							{
								MessagingCenter.Unsubscribe<object, string>(obj, "Barcode");
							}
							obj = null;
							await Syvatec.Forms.Syvatec.Hide();
						});
						return;
					}
				}
			});
			return false;
		}

		async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			// Ignores further taps until the detail popup's Show task completes.
			if (busy) { return; }
			busy = true;

			if (e.ItemData is jsonPickinglistdetail detail)
			{
				ViewModel.Current = detail;
				await detailPopup.Show();
			}

			busy = false;
		}

		/// <summary>
		/// internal_set stores the page's own wish. Outside callers can always hide the FAB, but
		/// can only show it if the stored wish is visible: after ShowFAB(false), ShowFAB(true,
		/// false) does nothing.
		/// </summary>
		public void ShowFAB(bool visible, bool internal_set = true)
		{
			if (internal_set)
			{
				internal_fab_visible = visible;
			} else
			{
				if (visible)
				{
					if (!internal_fab_visible)
					{
						return;
					}
				}
			}

			if (visible)
			{
				FAB.FadeTo(1, 200, Easing.Linear);
			} else
			{
				FAB.FadeTo(0, 200, Easing.Linear);
			}
		}

		void ContentPage_Appearing(object sender, EventArgs e)
		{
		}

		void ContentPage_Disappearing(object sender, EventArgs e)
		{
		}

		void CloseGift_Clicked(object sender, EventArgs e) 
		{
			ViewModel.CloseGift = true;
		}

		void FAB_Clicked(object sender, EventArgs e)
		{
			if (!(service is null))
			{
				service.Scan();
			}
		}

		void ListView_Swiping(object sender, SwipingEventArgs e)
		{
			// The flag is recomputed on each swipe update, so only the offset at the end of the
			// swipe counts.
			delete = (e.SwipeOffSet >= ViewModel.SwipeWidthAction);
		}

		void ListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
		{
			var list = sender as SfListView;

			if (delete)
			{
				delete = false;
				list.ResetSwipe(false);
				ViewModel.NotFoundCommand.Execute(e.ItemData as jsonPickinglistdetail);
			} else
			{
				// A short swipe stays open at no more than 56 units.
				if (e.SwipeOffset > 56d)
				{
					e.SwipeOffset = 56d;
				}
			}
		}

		void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			ListView.ResetSwipe(false);
			// The tapped action view's binding context is the detail row that gets marked.
			ViewModel.NotFoundCommand.Execute((sender as AbsoluteLayout).BindingContext);
		}

		public async Task OnAppeared()
		{
			IsEnabled = true;
		}

		/// <summary>
		/// Hides the grid while data is updated; EndUpdating fades it back in over 200 ms.
		/// </summary>
		public void StartUpdating()
		{
			if (!(MainGrid is null))
			{
				MainGrid.Opacity = 0;
			}
		}

		public async void EndUpdating()
		{
			if (!(MainGrid is null))
			{
				await MainGrid.FadeTo(1, 200, Easing.Linear);
			}
		}

		public void HideDetailPopup()
		{
			if (!(detailPopup is null))
			{
				detailPopup.Hide();
			}
		}
	}
}
