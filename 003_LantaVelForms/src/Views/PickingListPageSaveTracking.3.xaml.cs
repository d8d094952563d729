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
		#endregion

		#region -------------------------------------------------------- PROTECTED / INTERNAL MEMBERS
		#endregion

		#region -------------------------------------------------------- PUBLIC MEMBERS
		public async System.Threading.Tasks.Task<bool> CheckIfClose() => true;

		public void ShowFAB(bool visible, bool internal_set = true) { }

		public async System.Threading.Tasks.Task OnAppeared() => IsEnabled = true;

		public void StartUpdating() => Content.Opacity = 0;

		public async void EndUpdating() => await Content.FadeTo(1, 200, Easing.Linear);
		#endregion

		#region -------------------------------------------------------- CONSTRUCT
		public PickingListPageSaveTracking()
		{
			InitializeComponent();
		}
		#endregion

		#region -------------------------------------------------------- INITIALIZERS
		#endregion

		#region -------------------------------------------------------- METHODS
		static DataTemplate CreateExtraInfoTemplate()
		{
			// The factory runs once per row, so every row gets its own spans and label instead of
			// sharing one instance.
			return new DataTemplate(() =>
			{
				var labelSpan = new Span { FontSize = 14 };
				// Binds to a lowercase "label" member of each item; a member named otherwise
				// leaves the span empty.
				labelSpan.SetBinding(Span.TextProperty, "label");
				// Dynamic resources keep the caption and value colours in step when the theme's
				// resource values change at runtime.
				labelSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

				// The space sits in its own span so it keeps the caption's muted colour.
				var separatorSpan = new Span { Text = " ", FontSize = 14 };
				separatorSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

				var valueSpan = new Span { FontSize = 14 };
				valueSpan.SetBinding(Span.TextProperty, "value");
				valueSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");

				var formatted = new FormattedString();
				formatted.Spans.Add(labelSpan);
				formatted.Spans.Add(separatorSpan);
				formatted.Spans.Add(valueSpan);

				// Kept to one line and cut at the tail, so a long value loses its end rather than
				// wrapping; a wrap would not fit the fixed 22-unit cell.
				var label = new Xamarin.Forms.Label
				{
					VerticalTextAlignment = TextAlignment.End,
					MaxLines = 1,
					LineBreakMode = LineBreakMode.TailTruncation,
					FormattedText = formatted
				};

				return new ViewCell
				{
					Height = 22,
					View = label
				};
			});
		}
		#endregion

		#region -------------------------------------------------------- EVENTHANDLERS
		#endregion
	}
}
