/*
 * Supplies a template for an orange, tappable action cell whose centered white icon glyph is
 * styled from the "ICON" resource, with each tap routed to the page's TapGestureRecognizer_Tapped
 * handler.
 */
using System.Collections.ObjectModel;
using Forms9Patch;
using Newtonsoft.Json;
using Syncfusion.XForms.Buttons;
using Syvatec.Forms.Services;
using LantaVel.Forms.Models;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static System.Collections.ObjectModel.ObservableCollection<LantaVel.Forms.Models.jsonPickinglistdetail>;

namespace LantaVel.Forms.Views
{
	public partial class PickingListPage : ContentPage, ICanCancelClosePage, IPageHasViewModel, IFABPage
	{
		/// <summary>
		/// The expression body returns a new DataTemplate on every read, and each cell it creates
		/// gets its own layout and recognizer.
		/// </summary>
		DataTemplate ActionTemplate => new DataTemplate(() =>
		{
			var layout = new Xamarin.Forms.AbsoluteLayout
			{
				BackgroundColor = Xamarin.Forms.Color.Orange,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};

			var tap = new Xamarin.Forms.TapGestureRecognizer();
			tap.Tapped += TapGestureRecognizer_Tapped;
			layout.GestureRecognizers.Add(tap);

			// InputTransparent lets taps on the glyph fall through to the layout's recognizer.
			var icon = new Xamarin.Forms.Label
			{
				Text = "\uEA76",
				TextColor = Xamarin.Forms.Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				InputTransparent = true
			};
			// With SizeProportional, width and height of 1 fill the layout, while x and y stay
			// absolute at 0.
			Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(icon, new Rectangle(0d, 0d, 1d, 1d));
			Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(icon, AbsoluteLayoutFlags.SizeProportional);

			object iconStyle;
			// Page resources are searched first; application resources are searched only if the
			// page has no "ICON" entry and an application exists.
			if (Resources.TryGetValue("ICON", out iconStyle)
				|| (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Resources.TryGetValue("ICON", out iconStyle)))
			{
				icon.Style = (Style)iconStyle;
			}

			layout.Children.Add(icon);
			return layout;
		});
	}
}
