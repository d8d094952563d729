/*
 * Builds, in code, the view tree for one row of a list item template and resolves the static
 * resources it needs. LoadDataTemplate creates a fresh Grid on each call, placing an image area
 * with fallback and check overlay on the left, stacked text in the middle, a quantity figure on
 * the right and a divider under the text, all bound by property name to the row's binding context.
 * Styles and the converter are fetched once through FindResource, which searches the objects in
 * parentValues before the application's resources, while colours use dynamic resources and so
 * follow later theme changes.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace LantaVel.Forms.Views
{
    public partial class PickingListPage : Xamarin.Forms.ContentPage, Syvatec.Forms.Services.ICanCancelClosePage, Syvatec.Forms.ViewModels.IPageHasViewModel, Syvatec.Forms.ViewModels.IFABPage
    {
        private sealed partial class cm
        {
            /// <summary>
            /// Returns the row root as object; every call builds new controls, so rows never share
            /// view instances. Binding paths are resolved against whatever item the list assigns as
            /// the row's BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Fixed rows take 16 + 16 + 1 = 33 of the 104 requested height, and the star row
                // gets what remains after any row spacing. Columns are 100 for the image, a 20
                // gap, star width for text, 64 for quantity and a 16 right edge.
                Grid grid = new Grid
                {
                    HeightRequest = 104d,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d)
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
                // The thin last row holds only the divider, so it sits along the bottom edge below
                // the content row.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16d) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16d) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16d) });

                // The placeholder background, icon, image and check mark all share cell row 1,
                // column 0; later children draw over earlier ones, so the check mark lands on top
                // of the image.
                BoxView noImageBackground = new BoxView();
                Grid.SetRow(noImageBackground, 1);
                Grid.SetColumn(noImageBackground, 0);
                // The placeholder background and icon appear only while the item's noimage value
                // is true, sitting under the image area.
                noImageBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding("noimage"));
                noImageBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "OnSurface_Disabled");
                grid.Children.Add(noImageBackground);

                Label noImageIcon = new Label();
                Grid.SetRow(noImageIcon, 1);
                Grid.SetColumn(noImageIcon, 0);
                noImageIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("noimage"));
                noImageIcon.Text = "\uE3B3";
                // Looked up once when the row is built; if no dictionary holds "ICON",
                // FindResource returns null and the cast leaves the style unset.
                noImageIcon.Style = (Style)FindResource("ICON");
                noImageIcon.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                noImageIcon.HorizontalOptions = LayoutOptions.Center;
                noImageIcon.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(noImageIcon);

                // FFImageLoading's CachedImage loads the bound image source; AspectFit keeps the
                // whole picture visible inside the 100-wide column.
                CachedImage productImage = new CachedImage();
                productImage.SetBinding(CachedImage.SourceProperty, new Binding("image"));
                Grid.SetRow(productImage, 1);
                Grid.SetColumn(productImage, 0);
                productImage.Aspect = Aspect.AspectFit;
                productImage.VerticalOptions = LayoutOptions.StartAndExpand;
                productImage.Margin = new Thickness(1d);
                grid.Children.Add(productImage);

                Label checkLabel = new Label();
                Grid.SetRow(checkLabel, 1);
                Grid.SetColumn(checkLabel, 0);
                checkLabel.SetBinding(Label.TextProperty, new Binding("check"));
                checkLabel.Style = (Style)FindResource("ICON");
                // The check glyph's text and colour both come from the item, so the item decides
                // what mark shows and in which colour.
                checkLabel.SetBinding(Label.TextColorProperty, new Binding("checkcolor"));
                checkLabel.VerticalOptions = LayoutOptions.StartAndExpand;
                // EndAndExpand with StartAndExpand pins the check mark to the top-right corner of
                // the image cell.
                checkLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                checkLabel.Margin = new Thickness(0d);
                grid.Children.Add(checkLabel);

                StackLayout details = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0d
                };
                Grid.SetRow(details, 1);
                Grid.SetColumn(details, 2);
                // Spanning columns 2 and 3 lets long text run under the quantity column, which
                // shares column 3 and draws over it.
                Grid.SetColumnSpan(details, 2);

                Label overlineLabel = new Label();
                overlineLabel.SetBinding(Label.TextProperty, new Binding("overline"));
                overlineLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                overlineLabel.FontSize = 10d;
                details.Children.Add(overlineLabel);

                Forms9Patch.Label titleLabel = new Forms9Patch.Label();
                titleLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("title"));
                titleLabel.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "OnSurface_Active");
                titleLabel.SetValue(Xamarin.Forms.Label.FontSizeProperty, 16d);
                // Forms9Patch shrinks the title to fit the width on a single line, so long titles
                // get smaller instead of wrapping.
                titleLabel.SetValue(Forms9Patch.Label.AutoFitProperty, Forms9Patch.AutoFit.Width);
                titleLabel.SetValue(Forms9Patch.Label.LinesProperty, 1);
                details.Children.Add(titleLabel);

                Label subtitleLabel = new Label();
                subtitleLabel.SetBinding(Label.TextProperty, new Binding("subtitle"));
                subtitleLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                subtitleLabel.FontSize = 14d;
                details.Children.Add(subtitleLabel);

                Label sizeLabel = new Label();
                // The whole size line, caption included, hides when size_isvisible is false.
                sizeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("size_isvisible"));
                FormattedString sizeText = new FormattedString();
                // Caption, a space and the bound value are separate spans so the caption can stay
                // inactive-coloured while the value uses the active colour.
                Span sizeCaption = new Span { Text = Syvatec.Forms.Resources.AppResources.Size, FontSize = 14d };
                sizeCaption.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
                sizeText.Spans.Add(sizeCaption);
                Span sizeSeparator = new Span { Text = " ", FontSize = 14d };
                sizeSeparator.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
                sizeText.Spans.Add(sizeSeparator);
                Span sizeValue = new Span { FontSize = 14d };
                sizeValue.SetBinding(Span.TextProperty, new Binding("size"));
                sizeValue.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");
                sizeText.Spans.Add(sizeValue);
                sizeLabel.FormattedText = sizeText;
                details.Children.Add(sizeLabel);

                grid.Children.Add(details);

                Label quantityLabel = new Label();
                // The two quantity labels share one cell; this one binds isauxproduct through the
                // converter stored under "inverter", while the next label binds it directly, so
                // which one shows depends on that flag.
                quantityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("isauxproduct", converter: (IValueConverter)FindResource("inverter")));
                Grid.SetRow(quantityLabel, 1);
                Grid.SetColumn(quantityLabel, 3);
                quantityLabel.HorizontalOptions = LayoutOptions.End;
                quantityLabel.VerticalOptions = LayoutOptions.End;
                // The -8 bottom margin lets the large 24-size figure reach below the content row
                // toward the lower padding row.
                quantityLabel.Margin = new Thickness(0d, 0d, 0d, -8d);
                FormattedString quantityText = new FormattedString();
                // meta is drawn large and meta2 follows it smaller in the inactive colour within
                // one label.
                Span metaSpan = new Span { FontSize = 24d };
                metaSpan.SetBinding(Span.TextProperty, new Binding("meta"));
                metaSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");
                quantityText.Spans.Add(metaSpan);
                Span meta2Span = new Span { FontSize = 14d };
                meta2Span.SetBinding(Span.TextProperty, new Binding("meta2"));
                meta2Span.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
                quantityText.Spans.Add(meta2Span);
                quantityLabel.FormattedText = quantityText;
                grid.Children.Add(quantityLabel);

                // The aux variant shows only the large meta value, without the meta2 span.
                Label auxQuantityLabel = new Label();
                auxQuantityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("isauxproduct"));
                Grid.SetRow(auxQuantityLabel, 1);
                Grid.SetColumn(auxQuantityLabel, 3);
                auxQuantityLabel.HorizontalOptions = LayoutOptions.End;
                auxQuantityLabel.VerticalOptions = LayoutOptions.End;
                auxQuantityLabel.Margin = new Thickness(0d, 0d, 0d, -8d);
                FormattedString auxQuantityText = new FormattedString();
                Span auxMetaSpan = new Span { FontSize = 24d };
                auxMetaSpan.SetBinding(Span.TextProperty, new Binding("meta"));
                auxMetaSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");
                auxQuantityText.Spans.Add(auxMetaSpan);
                auxQuantityLabel.FormattedText = auxQuantityText;
                grid.Children.Add(auxQuantityLabel);

                BoxView divider = new BoxView();
                // Starting at column 2 and spanning three columns makes the divider begin under
                // the text and stop at the grid's right edge, leaving the image column clear.
                Grid.SetRow(divider, 3);
                Grid.SetColumn(divider, 2);
                Grid.SetColumnSpan(divider, 3);
                divider.HorizontalOptions = LayoutOptions.FillAndExpand;
                divider.HeightRequest = 1d;
                divider.SetDynamicResource(BoxView.ColorProperty, "Divider");
                grid.Children.Add(divider);

                return grid;
            }

            /// <summary>
            /// Static lookup: the value is read once, and later dictionary changes do not reach
            /// controls that already used it.
            /// </summary>
            private object FindResource(string key)
            {
                // parentValues is searched in its enumeration order and the first match wins;
                // entries that are not VisualElements, or have no Resources dictionary, are
                // skipped.
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
                // Application resources are the fallback when no entry in parentValues holds the
                // key.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                {
                    return appValue;
                }
                // A missing key yields null instead of an exception, so callers get an unset style
                // or converter.
                return null;
            }
        }
    }
}
