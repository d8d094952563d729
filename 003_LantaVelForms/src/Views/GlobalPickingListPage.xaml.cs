using System;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Syvatec;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Syvatec.Forms;
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.Models;

namespace LantaVel.Forms.Views
	{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GlobalPickingListPage : ContentPage, Syvatec.Forms.ViewModels.IPageHasViewModel
		{
		MasterRecordItems collitem { get; set; }
		MasterRecordItems customeritem { get; set; }
		public bool CheckIfFormIsFilled { get; set; }
		string QueryString { get; set; }
		PickingRecord newentity { get; set; }
		bool IsEntryPopulated { get; set; }
		bool IsPanelOpen { get; set; }
		SortOptions Sorting { get; set; }
		FilterOptions Filtering { get; set; }
		double currentListheight { get; set; }
		public bool unauthorized { get; set; }
		public double listitem_height { get; set; }
		public event EventHandler QueryRequested;
		IAssetService AssetService { get; set; }

		public void RemoveFromSearchByRecordId(long detailId)
			{
			// With no ItemsSource yet there is nothing to remove, so the call does nothing.
			if (null != listView.ItemsSource)
				{
				foreach (PickingListModel line in listView.ItemsSource)
					{
					if (detailId == line.DetailId)
						{
						// Removing inside the foreach is only workable because of the break below:
						// the enumerator is not advanced again after the collection changes. Only
						// the first row with a matching DetailId is removed.
						listView.BeginRefresh();
						(listView.ItemsSource as System.Collections.IList).Remove(line);
						listView.EndRefresh();
						break;
						}
					}
				}
			}

		void RefreshView()
			{
			// The setting's placeholders are filled in this order: work area, user code, filter,
			// sorting.
			QueryString = string.Format(t5.Properties.Settings.Default.Query, UserSettings.WorkAreaId, CurrentUser.user_code, t5.Properties.Settings.Default.Filter, t5.Properties.Settings.Default.Sorting);
			System.Diagnostics.Debug.WriteLine(QueryString);
			// Listeners build the list from QueryString, so it must be set before the event is
			// raised.
			QueryRequested?.Invoke(this, new EventArgs());
			}

		protected override bool OnBackButtonPressed()
			{
			// Returning true consumes the hardware back button, so this page is never popped by
			// it.
			return true;
			}

		async public void RefreshFromSearch(HomePage homePage)
			{
			//Message the user if they search and the app doesn't have a GPS location and has not provided this permission
			if (Filtering == FilterOptions.AverageCheckedOut || Filtering == FilterOptions.NearMe ||	Sorting == SortOptions.Distance)
				{
				if (await PermissionsService.CheckWhenInUseAsync())
					{
					QueryString = String.Format(Syvatec.Forms.Helpers.Settings.PickGlobalQuery, CurrentLocation.Longitude, CurrentLocation.Latitude, UserSettings.WorkAreaId);
					}
				else
					{
					//Message the user and change search to not include GPS
					await homePage.DisplayAlert(Syvatec.Forms.Helpers.Settings.LocationServicesNotPermitted, Syvatec.Forms.Helpers.Settings.LocationServicesNotPermittedMessage, Syvatec.Forms.Helpers.Settings.Ok);
					// When location permission is refused, the filter and sort fall back to
					// options that need no GPS position.
					Filtering = FilterOptions.Nothing;
					Sorting = SortOptions.Updated;
					}
				}
			else
				{
				// String.Format writes null arguments as empty text, so the longitude and latitude
				// slots are left blank and only the work area is filled.
				QueryString = string.Format(Syvatec.Forms.Helpers.Settings.PickGlobalQuery, null, null, UserSettings.WorkAreaId);
				}
			}

		/*****
		*   Detail: CheckAuthorization - Routine checks to see if the user has the perms to use page
		*			If not a message is sent to the user
		 *****/
		void CheckAuthorization()
			{
			/*******
			*	If the user does not have the permissions then go no further
			*	Display message
			 *******/
			if (unauthorized == true)
				{
				App.Current.MainPage.DisplayAlert("Authorization", "Unauthorized. Please contact your administrator to have read he permission added to your account.", "Ok");
				}
			}

		protected override void OnAppearing()
			{
			base.OnAppearing();

			// The alert is only shown; the refresh below still runs for an unauthorized user.
			CheckAuthorization();

			RefreshView();

			// This is sent after RefreshView, so subscribers see the new query already requested.
			MessagingCenter.Send<GlobalPickingListPage>(this, "Updated");
			}

		/*****
		*   Detail: CreatePickingListCell - Row of the picking list: icon, overline and meta,
		*			code and subtitle, expand arrow and divider
		 *****/
		static ViewCell CreatePickingListCell()
			{
			// InputTransparent lets taps pass through the row content to the ViewCell, so list
			// selection still fires.
			var grid = new Grid
				{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				InputTransparent = true
				};
			// Rows are a 12 top gap, a 16 header line, content, and a 1 divider. With the cell
			// height of 88, content gets 88 - 12 - 16 - 1 = 59.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			// Columns are a 16 margin, a 40 avatar, a 16 gap, text, and a 16 right margin.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

			// CornerRadius 20 is half of the 40 size, which draws the avatar as a circle.
			var avatar = new BoxView
				{
				CornerRadius = 20,
				WidthRequest = 40,
				HeightRequest = 40,
				BackgroundColor = Color.Gray,
				VerticalOptions = LayoutOptions.StartAndExpand
				};
			Grid.SetRow(avatar, 1);
			Grid.SetRowSpan(avatar, 2);
			Grid.SetColumn(avatar, 1);
			grid.Children.Add(avatar);

			// The icon label shares the avatar's cell and row span, so it draws on top of the
			// circle. The 8 top margin moves it down onto it.
			var image = new Label
				{
				VerticalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0, 8, 0, 0),
				HorizontalOptions = LayoutOptions.Center
				};
			Grid.SetRowSpan(image, 2);
			Grid.SetRow(image, 1);
			Grid.SetColumn(image, 1);
			image.SetBinding(Label.TextProperty, "image");
			image.SetDynamicResource(VisualElement.StyleProperty, "ICON");
			image.SetDynamicResource(Label.TextColorProperty, "Surface");
			grid.Children.Add(image);

			var header = new Grid();
			Grid.SetRow(header, 1);
			Grid.SetColumn(header, 3);
			header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var overline = new Label
				{
				FontSize = 10,
				MaxLines = 1,
				HorizontalOptions = LayoutOptions.Fill,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.End
				};
			overline.SetBinding(Label.TextProperty, "overline");
			overline.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
			header.Children.Add(overline);

			var meta = new Label
				{
				FontSize = 12,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				HorizontalTextAlignment = TextAlignment.End
				};
			// Meta takes the Auto column on the right, and the overline truncates in the Star
			// column so long text cannot push meta out.
			Grid.SetColumn(meta, 1);
			meta.SetBinding(Label.TextProperty, "meta");
			meta.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
			header.Children.Add(meta);
			grid.Children.Add(header);

			var details = new StackLayout
				{
				Orientation = StackOrientation.Vertical,
				Spacing = 0
				};
			Grid.SetRow(details, 2);
			Grid.SetColumn(details, 3);

			var code = new Label { FontSize = 16 };
			code.SetBinding(Label.TextProperty, "plcode");
			code.SetDynamicResource(Label.TextColorProperty, "OnSurface_Active");
			details.Children.Add(code);

			var subtitle = new Label
				{
				FontSize = 14,
				Margin = new Thickness(0, 4, 0, 0)
				};
			subtitle.SetBinding(Label.TextProperty, "subtitle");
			subtitle.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
			details.Children.Add(subtitle);
			grid.Children.Add(details);

			var arrowPanel = new StackLayout
				{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0
				};
			// The arrow panel shares the text cell with the details and stays at its right edge
			// through End alignment.
			Grid.SetRow(arrowPanel, 2);
			Grid.SetColumn(arrowPanel, 3);

			var arrow = new Label
				{
				Text = "\uE5CF",
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
				};
			arrow.SetDynamicResource(VisualElement.StyleProperty, "ICON");
			arrow.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
			arrow.SetBinding(VisualElement.RotationProperty, "rotation");
			arrowPanel.Children.Add(arrow);
			grid.Children.Add(arrowPanel);

			var divider = new BoxView
				{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 1
				};
			// Spanning columns 3 and 4 starts the divider at the text indent and runs it to the
			// row's right edge, past the margin.
			Grid.SetRow(divider, 3);
			Grid.SetColumn(divider, 3);
			Grid.SetColumnSpan(divider, 2);
			divider.SetDynamicResource(BoxView.ColorProperty, "Divider");
			grid.Children.Add(divider);

			return new ViewCell
				{
				Height = 88,
				View = grid
				};
			}
		}
	}
