/*
 * Builds in code the visual tree for one list row: a ViewCell 104 units high holding a grid with a
 * cached image, a status icon label over it, a stack of text lines, a large value at the right and
 * a one-unit divider. Each text, image and visibility value is bound by name to a field of the
 * row's binding context, such as "image", "check" or "title". Colors come from dynamic resources,
 * so rows follow changes to the "Surface", "OnSurface_Active", "OnSurface_Inactive" and "Divider"
 * keys. Each call returns a new cell with its own visuals.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LantaVel.Forms.Views {
    
    
    public partial class GlobalPickingListPage : global::Xamarin.Forms.ContentPage, global::Syvatec.Forms.ViewModels.IPageHasViewModel {
        private sealed partial class aw {
            /// <summary>
            /// Returns the ViewCell typed as object, with the grid as its view.
            /// </summary>
            internal object LoadDataTemplate() {
                var root = new Grid {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                var template = new ViewCell { Height = 104 };

                // The name scope is attached to the cell and "Item" is registered to the grid, so
                // name lookups inside one row resolve to that row's grid and not to another row's.
                var nameScope = new NameScope();
                NameScope.SetNameScope(template, nameScope);
                ((INameScope)nameScope).RegisterName("Item", root);
                // StyleId defaults to the registered name only when nothing has set it already.
                if (root.StyleId == null) {
                    root.StyleId = "Item";
                }

                // A dynamic resource, unlike a one-time lookup, updates the background if the
                // "Surface" entry is replaced later.
                root.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
                // Rows are 16 top padding, a star content row, 16 bottom padding and a 1-unit
                // divider row; the star row gets what is left of the 104-unit cell after the 33
                // fixed units and any row spacing.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // Columns are 100 for the image, a 20 gap, star for text, 64 for the trailing
                // value and a 16 right margin.
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

                var cachedImage = new CachedImage {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(1)
                };
                cachedImage.SetBinding(CachedImage.SourceProperty, "image");
                Grid.SetRow(cachedImage, 1);
                Grid.SetColumn(cachedImage, 0);
                root.Children.Add(cachedImage);

                // Shares the image's cell and is pushed to the top-right, so the bound icon
                // overlays the image's upper corner.
                var label = new Label();
                Grid.SetRow(label, 1);
                Grid.SetColumn(label, 0);
                label.SetBinding(Label.TextProperty, "check");
                // The "ICON" style is applied only when an application exists and defines that
                // key; otherwise the label keeps its default look.
                if (Application.Current != null && Application.Current.Resources.TryGetValue("ICON", out object iconStyle)) {
                    label.Style = (Style)iconStyle;
                }
                // A bound value takes precedence over any color the style's setters give.
                label.SetBinding(Label.TextColorProperty, "checkcolor");
                label.VerticalOptions = LayoutOptions.StartAndExpand;
                label.HorizontalOptions = LayoutOptions.EndAndExpand;
                label.Margin = new Thickness(0);
                root.Children.Add(label);

                var stackLayout = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };
                Grid.SetRow(stackLayout, 1);
                Grid.SetColumn(stackLayout, 2);
                // Spans the text and value columns, so the text lines can run under the area of
                // the trailing value.
                Grid.SetColumnSpan(stackLayout, 2);

                var label1 = new Label { FontSize = 10 };
                label1.SetBinding(Label.TextProperty, "overline");
                label1.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                stackLayout.Children.Add(label1);

                // Auto-fit on width with one line makes the title shrink from 16 so it stays on a
                // single line instead of wrapping.
                var label2 = new global::Forms9Patch.Label();
                label2.SetBinding(Label.TextProperty, "title");
                label2.SetDynamicResource(Label.TextColorProperty, "OnSurface_Active");
                label2.SetValue(Label.FontSizeProperty, 16d);
                label2.SetValue(global::Forms9Patch.Label.AutoFitProperty, global::Forms9Patch.AutoFit.Width);
                label2.SetValue(global::Forms9Patch.Label.LinesProperty, 1);
                stackLayout.Children.Add(label2);

                var label3 = new Label { FontSize = 14 };
                label3.SetBinding(Label.TextProperty, "subtitle");
                label3.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                stackLayout.Children.Add(label3);

                // Shows the localized size caption, a space and the bound size, and is hidden
                // whenever "size_isvisible" is false.
                var label4 = new Label();
                label4.SetBinding(VisualElement.IsVisibleProperty, "size_isvisible");
                var span = new Span { Text = global::Syvatec.Forms.Resources.AppResources.Size, FontSize = 14 };
                span.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
                var span1 = new Span { Text = " ", FontSize = 14 };
                span1.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
                var span2 = new Span { FontSize = 14 };
                span2.SetBinding(Span.TextProperty, "size");
                span2.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");
                var formattedString = new FormattedString();
                formattedString.Spans.Add(span);
                formattedString.Spans.Add(span1);
                formattedString.Spans.Add(span2);
                label4.FormattedText = formattedString;
                stackLayout.Children.Add(label4);
                root.Children.Add(stackLayout);

                // The negative bottom margin lets the large value drop 8 units below the content
                // row into the bottom padding row.
                var label5 = new Label {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, -8),
                    FontSize = 24
                };
                Grid.SetRow(label5, 1);
                Grid.SetColumn(label5, 3);
                label5.SetBinding(Label.TextProperty, "meta3");
                label5.SetDynamicResource(Label.TextColorProperty, "OnSurface_Active");
                root.Children.Add(label5);

                var boxView = new BoxView {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1
                };
                // Placed in the 1-unit row across columns 2 to 4, so the divider starts after the
                // image and gap columns.
                Grid.SetRow(boxView, 3);
                Grid.SetColumn(boxView, 2);
                Grid.SetColumnSpan(boxView, 3);
                boxView.SetDynamicResource(BoxView.ColorProperty, "Divider");
                root.Children.Add(boxView);

                template.View = root;
                return template;
            }
        }
    }
}
