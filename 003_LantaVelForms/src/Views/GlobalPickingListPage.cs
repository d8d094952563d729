/*
 * Shows a global picking list as rows of two kinds. One kind is a header for each associated
 * picking list, the other a product line. A template selector picks each row's cell, and the view
 * model built from the master row and the full list supplies the rows. Tapping a header asks the
 * view model to open that list and redraw. Back unlocks the list on the server. StartUpdating and
 * EndUpdating hide the main grid and fade it back in around an update.
 */
using System.Threading.Tasks;
using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;

namespace LantaVel.Forms.Views
{
    /// <summary>A list made of associated picking lists: each one a header row that opens onto its products.</summary>
    public partial class GlobalPickingListPage
    {
        public PickingListViewModel ViewModel { get; }

        public GlobalPickingListPage(jsonPickinglistmaster master, jsonPickinglist pl)
        {
            InitializeComponent();
            // The selector is set before the BindingContext, so the first rows already get the
            // right cells.
            ListView.ItemTemplate = new RowTemplateSelector();
            BindingContext = ViewModel = new PickingListViewModel(this, master, pl);
        }

        sealed class RowTemplateSelector : DataTemplateSelector
        {
            readonly DataTemplate product = new DataTemplate(() => new aw().LoadDataTemplate());
            readonly DataTemplate associated = new DataTemplate(CreatePickingListCell);

            /// <summary>
            /// Anything that is not an associated-list header gets the product template.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item is jsonAssociatedpl ? associated : product;
        }

		/*****
		*   Detail: CreatePickingListCell - Row of the picking list: icon, overline and meta,
		*			code and subtitle, expand arrow and divider
		 *****/
		static ViewCell CreatePickingListCell()
			{
			// InputTransparent lets taps go through the layout to the list's ItemTapped.
			var grid = new Grid
				{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				InputTransparent = true
				};
			// Rows: 12 top spacing, 16 for the header line, the rest for the details, and 1 for
			// the divider.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			// Columns: 16 margin, 40 avatar, 16 gap, the rest for the text, and 16 margin.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

			// A corner radius of half of 40 makes the grey box a circle.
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

			// Sits in the same cells as the avatar, moved down by 8, so the icon glyph is drawn on
			// the circle.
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

			// The nested header grid gives the overline the remaining width, so a long overline is
			// truncated before it pushes the meta aside.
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

			// Shares the details cell and aligns to its end, so the arrow is drawn over the right
			// edge of the text area.
			var arrowPanel = new StackLayout
				{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0
				};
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
			// Turns the arrow with the row's rotation, 180 while the list is open.
			arrow.SetBinding(VisualElement.RotationProperty, "rotation");
			arrowPanel.Children.Add(arrow);
			grid.Children.Add(arrowPanel);

			// Spans the text column and the right margin, leaving the avatar side without a line.
			var divider = new BoxView
				{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 1
				};
			Grid.SetRow(divider, 3);
			Grid.SetColumn(divider, 3);
			Grid.SetColumnSpan(divider, 2);
			divider.SetDynamicResource(BoxView.ColorProperty, "Divider");
			grid.Children.Add(divider);

			// With a fixed height of 88, the star row gets 88 - 12 - 16 - 1 = 59.
			return new ViewCell
				{
				Height = 88,
				View = grid
				};
			}

        /// <summary>A header row opens its list and closes the others.</summary>
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only header rows react. Taps on product lines are ignored here.
            if (e.Item is jsonAssociatedpl pl)
            {
                ViewModel.ShowDetail(pl);
                ViewModel.Refresh();
                ViewModel.OnPropertyChanged(pl);
            }
        }

        /// <summary>Back leaves the list to the other devices.</summary>
        protected override bool OnBackButtonPressed()
        {
            // The list is unlocked before the page is popped.
            Services.SyvatecService.UnLock(ViewModel.Root.pickinglist);
            return base.OnBackButtonPressed();
        }

        public async Task OnAppeared() => IsEnabled = true;

        /// <summary>
        /// Pair with EndUpdating: the grid is hidden here and faded back in over 200 ms there.
        /// </summary>
        public void StartUpdating() => MainGrid.Opacity = 0;

        public async void EndUpdating() => await MainGrid.FadeTo(1, 200, Easing.Linear);
    }
}
