/*
 * Builds the row template for showing label/value pairs in the popup: each item's "label" and
 * "value" properties bind to two spans of one single-line label, coloured from theme resources.
 */
using Rg.Plugins.Popup.Pages;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;

namespace LantaVel.Forms.Views
{
    public partial class NotFoundsDetailPopup : PopupPage
    {
        private static DataTemplate CreateExtraInfoTemplate()
        {
            // The factory runs once for each cell created, so every row gets its own spans and
            // bindings.
            return new DataTemplate(() =>
            {
                var labelSpan = new Span { FontSize = 14 };
                labelSpan.SetBinding(Span.TextProperty, "label");
                // A dynamic resource stays tied to its key, so swapping the theme at runtime
                // recolours rows already shown.
                labelSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

                var separatorSpan = new Span { Text = " ", FontSize = 14 };
                separatorSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

                var valueSpan = new Span { FontSize = 14 };
                valueSpan.SetBinding(Span.TextProperty, "value");
                valueSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");

                var formattedText = new FormattedString();
                formattedText.Spans.Add(labelSpan);
                formattedText.Spans.Add(separatorSpan);
                formattedText.Spans.Add(valueSpan);

                // One line with tail truncation keeps long values from wrapping past the fixed
                // 22-unit cell height.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.End,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FormattedText = formattedText
                };

                return new ViewCell
                {
                    Height = 22,
                    View = label
                };
            });
        }
    }
}
