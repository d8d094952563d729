using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
namespace LantaVel.Forms.Views {
	public partial class PickingListsPage : global::Xamarin.Forms.ContentPage {

		private sealed partial class ed {

			internal object LoadDataTemplate() {
				var cell = new ViewCell {
					Height = 84
				};

				var rowGrid = new Grid {
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					RowDefinitions = {
						new RowDefinition { Height = new GridLength(14) },
						new RowDefinition { Height = new GridLength(16) },
						new RowDefinition { Height = GridLength.Star },
						new RowDefinition { Height = new GridLength(1) }
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength(16) },
						new ColumnDefinition { Width = new GridLength(40) },
						new ColumnDefinition { Width = new GridLength(16) },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = new GridLength(16) }
					}
				};

				var priorityBox = new BoxView {
					WidthRequest = 40,
					HeightRequest = 40,
					CornerRadius = new CornerRadius(20),
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Center
				};
				priorityBox.SetBinding(VisualElement.BackgroundColorProperty, "priority_color");
				Grid.SetRow(priorityBox, 1);
				Grid.SetRowSpan(priorityBox, 2);
				Grid.SetColumn(priorityBox, 1);
				rowGrid.Children.Add(priorityBox);

				var iconLabel = new Label {
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 8, 0, 0)
				};
				Grid.SetRow(iconLabel, 1);
				Grid.SetRowSpan(iconLabel, 2);
				Grid.SetColumn(iconLabel, 1);
				iconLabel.SetBinding(Label.TextProperty, "image");
				iconLabel.SetDynamicResource(VisualElement.StyleProperty, "ICON");
				iconLabel.SetDynamicResource(Label.TextColorProperty, "Surface");
				rowGrid.Children.Add(iconLabel);

				var headerGrid = new Grid {
					ColumnDefinitions = {
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};
				Grid.SetRow(headerGrid, 1);
				Grid.SetColumn(headerGrid, 3);

				var overlineLabel = new Label {
					FontSize = 10,
					MaxLines = 1,
					HorizontalOptions = LayoutOptions.Fill,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalOptions = LayoutOptions.End
				};
				overlineLabel.SetBinding(Label.TextProperty, "overline");
				overlineLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
				headerGrid.Children.Add(overlineLabel);

				var metaLabel = new Label {
					FontSize = 12,
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					HorizontalTextAlignment = TextAlignment.End
				};
				Grid.SetColumn(metaLabel, 1);
				metaLabel.SetBinding(Label.TextProperty, "meta");
				metaLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
				headerGrid.Children.Add(metaLabel);
				rowGrid.Children.Add(headerGrid);

				var textStack = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Spacing = 0
				};
				Grid.SetRow(textStack, 2);
				Grid.SetColumn(textStack, 3);

				var customerLabel = new Label {
					FontSize = 16
				};
				customerLabel.SetBinding(Label.TextProperty, "customer");
				customerLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Active");
				textStack.Children.Add(customerLabel);

				var subtitleLabel = new Label {
					FontSize = 14
				};
				subtitleLabel.SetBinding(Label.TextProperty, "subtitle");
				subtitleLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
				textStack.Children.Add(subtitleLabel);
				rowGrid.Children.Add(textStack);

				var divider = new BoxView {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 1
				};
				Grid.SetRow(divider, 3);
				Grid.SetColumn(divider, 3);
				Grid.SetColumnSpan(divider, 2);
				divider.SetDynamicResource(BoxView.ColorProperty, "Divider");
				rowGrid.Children.Add(divider);

				cell.View = rowGrid;
				return cell;
			}
		}
	}
}
