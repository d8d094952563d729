/*
 * Links a scanned or typed document number to its picking list, then stores a parcel tracking
 * barcode on that document. Barcode messages and the two entry fields feed the same two steps.
 * Search resolves the document to a picking list id and shows its products. Save sends the
 * tracking code and hides the page when the reply is "OK". The pickinglist field decides which
 * step a scan takes, and the searching task lets CheckIfClose wait for a running search before it
 * unlocks the list.
 */
using System;
using Xamarin.Forms;


using Forms9Patch;
using Xamarin.Forms.Xaml;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Services;
using Syvatec.Forms.Converters;

using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;

namespace LantaVel.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickingListPageSaveTracking : ContentPage, IPageHasViewModel, ICanCancelClosePage, IFABPage
	{
		#region ============================================================ STATIC
		#endregion

		#region -------------------------------------------------------- PRIVATE MEMBERS
		/// <summary>
		/// Serves only as the subscriber identity, so the Unsubscribe in CheckIfClose removes
		/// exactly the handler the constructor registered.
		/// </summary>
		readonly object obj = new object();
		/// <summary>
		/// Null until Search gets an id; while it is null, scans go to document lookup, and
		/// afterwards they go to tracking.
		/// </summary>
		string pickinglist;
		/// <summary>
		/// Starts completed so CheckIfClose can await it even if no search was ever started.
		/// </summary>
		System.Threading.Tasks.Task searching = System.Threading.Tasks.Task.CompletedTask;
		bool closing;
		#endregion

		#region -------------------------------------------------------- PROTECTED / INTERNAL MEMBERS
		#endregion

		#region -------------------------------------------------------- PUBLIC MEMBERS
		/// <summary>Closing leaves the list to the other devices and stops reading barcodes here.</summary>
		public async System.Threading.Tasks.Task<bool> CheckIfClose()
		{
			// Second and later calls return true at once, without repeating the unlock and hide.
			if (closing)
				return true;
			closing = true;
			// Unsubscribing before any await stops a new scan from starting a search or save while
			// the page closes.
			MessagingCenter.Unsubscribe<object, string>(obj, "Barcode");
			// Waiting lets a pending Search set pickinglist first, so a list found during closing
			// is still unlocked.
			await searching;
			if (pickinglist != null)
				await Services.SyvatecService.UnLock(pickinglist);
			await Syvatec.Forms.Syvatec.Hide();
			return false;
		}

		public void ShowFAB(bool visible, bool internal_set = true) { }

		public async System.Threading.Tasks.Task OnAppeared() => IsEnabled = true;

		public void StartUpdating() => Content.Opacity = 0;

		/// <summary>
		/// Pairs with StartUpdating: content hidden at opacity 0 fades back to 1 over 200 ms.
		/// </summary>
		public async void EndUpdating() => await Content.FadeTo(1, 200, Easing.Linear);
		#endregion

		#region -------------------------------------------------------- CONSTRUCT
		/// <summary>Saves a parcel's tracking number on the picking list of a document; key, when given, is that document.</summary>
		public PickingListPageSaveTracking(string key = null)
		{
			InitializeComponent();
			// Each product row gets its own dm, with this page as both root and parent value.
			Products.ItemTemplate = new DataTemplate(() => new dl.dm { parentValues = new object[] { this }, root = this }.LoadDataTemplate());
			MessagingCenter.Subscribe<object, string>(obj, "Barcode", async (sender, code) =>
			{
				(pickinglist == null ? DocumentNumber : TrackingNumber).Text = code;
				// The assignment inside the await stores the search task so CheckIfClose can wait
				// for it; saves are not stored.
				await (pickinglist == null ? searching = Search(code) : Save(code));
			});
			DocumentNumber.Text = key;
			// With a null key Search returns without a service call, and the page waits for a scan
			// or typed number.
			searching = Search(key);
		}
		#endregion

		#region -------------------------------------------------------- INITIALIZERS
		#endregion

		#region -------------------------------------------------------- METHODS
		/// <summary>The document's picking list and its products; an unknown document leaves the page waiting for another.</summary>
		async System.Threading.Tasks.Task Search(string key)
		{
			if (string.IsNullOrEmpty(key))
				return;
			// The one-argument SaveTracking resolves the document; a null id leaves pickinglist
			// unset, so further scans still look up documents.
			var id = await Services.SyvatecService.SaveTracking(key);
			if (id == null)
				return;
			pickinglist = id;
			// The callback fills the product list and only then reveals the tracking entry.
			await Services.SyvatecService.GetPickingList(id, pl =>
			{
				Products.ItemsSource = pl.products;
				Tracking.IsVisible = true;
			});
		}

		/// <summary>The tracking barcode stored on the list: confirmed, then the page closes.</summary>
		async System.Threading.Tasks.Task Save(string barcode)
		{
			// Any reply other than "OK" leaves the page open with no message, so the user can scan
			// again; the document sent is whatever DocumentNumber holds at save time.
			if (string.IsNullOrEmpty(barcode) || await Services.SyvatecService.SaveTracking(DocumentNumber.Text, barcode) != "OK")
				return;
			await Syvatec.Forms.Syvatec.DisplayAlert(string.Format(Forms.Resources.AppResources.TrackingNumber_Saved, barcode));
			await Syvatec.Forms.Syvatec.Hide();
		}

		static DataTemplate CreateExtraInfoTemplate()
		{
			return new DataTemplate(() =>
			{
				// The three spans share one font size; dynamic resources keep their colours
				// following changes to the named resources.
				var labelSpan = new Span { FontSize = 14 };
				labelSpan.SetBinding(Span.TextProperty, "label");
				labelSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

				var separatorSpan = new Span { Text = " ", FontSize = 14 };
				separatorSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

				var valueSpan = new Span { FontSize = 14 };
				valueSpan.SetBinding(Span.TextProperty, "value");
				valueSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");

				var formatted = new FormattedString();
				formatted.Spans.Add(labelSpan);
				formatted.Spans.Add(separatorSpan);
				formatted.Spans.Add(valueSpan);

				var label = new Xamarin.Forms.Label
				{
					VerticalTextAlignment = TextAlignment.End,
					MaxLines = 1,
					LineBreakMode = LineBreakMode.TailTruncation,
					FormattedText = formatted
				};

				// Each extra-info line is 22 high, while the list's overall height comes from the
				// extrainfo_Height binding.
				return new ViewCell
				{
					Height = 22,
					View = label
				};
			});
		}
		#endregion

		private sealed partial class dl
		{
			internal sealed partial class dm
			{
				/// <summary>
				/// The getter returns a value and a success flag, and the null setter makes the
				/// binding one-way; the part and name pair tells the binding which object's
				/// property change to listen for.
				/// </summary>
				static BindingBase Bind<T>(System.Func<jsonPickinglistdetail, (T, bool)> get, System.Func<jsonPickinglistdetail, object> part, string name) =>
					new Xamarin.Forms.Internals.TypedBinding<jsonPickinglistdetail, T>(get, null, new[] { System.Tuple.Create(part, name) });

				static Xamarin.Forms.Label Text(System.Func<jsonPickinglistdetail, (string, bool)> get, System.Func<jsonPickinglistdetail, object> part, string name)
				{
					var label = new Xamarin.Forms.Label();
					label.SetBinding(Xamarin.Forms.Label.TextProperty, Bind(get, part, name));
					return label;
				}

				/// <summary>A product of the list: image, brand, description, colour, size, quantities, code, barcode and extra information.</summary>
				internal object LoadDataTemplate()
				{
					var image = new Xamarin.Forms.Image { HeightRequest = 80, WidthRequest = 80 };
					image.SetBinding(Xamarin.Forms.Image.SourceProperty, Bind(bbg, bbh, "image"));
					// The size label also takes its visibility from size_isvisible.
					var size = Text(bbs, bbu, "size");
					size.SetBinding(IsVisibleProperty, Bind(bbq, bbr, "size_isvisible"));
					var extraInfo = new ListView { ItemTemplate = CreateExtraInfoTemplate() };
					extraInfo.SetBinding(ListView.ItemsSourceProperty, Bind(bda, bdb, "extrainfo_Items"));
					extraInfo.SetBinding(IsVisibleProperty, Bind(bdc, bdd, "extrainfo_HasItems"));
					extraInfo.SetBinding(HeightRequestProperty, Bind(bde, bdf, "extrainfo_Height"));
					var details = new StackLayout
					{
						Spacing = 0,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children = { Text(bbi, bbj, "overline"), Text(bbk, bbl, "title"), Text(bbo, bbp, "subtitle"), size,
							Text(bcn, bcp, "productcode"), Text(bcy, bcz, "barcode"), extraInfo },
					};
					// Lays out the image at left, the details stretching in the middle and the two
					// meta labels at right.
					var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(16, 8), Children = { image, details, Text(bby, bbz, "meta"), Text(bca, bcb, "meta2") } };
					return new ViewCell { View = row };
				}
			}
		}

		#region -------------------------------------------------------- EVENTHANDLERS
		async void DocumentNumber_Completed(object sender, System.EventArgs e)
		{
			// Clearing pickinglist and hiding the tracking entry first sends scans back to
			// document lookup if the new number is unknown.
			pickinglist = null;
			Tracking.IsVisible = false;
			await (searching = Search(DocumentNumber.Text));
		}

		/// <summary>
		/// A typed tracking number goes through the same Save as a scanned one.
		/// </summary>
		async void TrackingNumber_Completed(object sender, System.EventArgs e) => await Save(TrackingNumber.Text);
		#endregion
	}
}
