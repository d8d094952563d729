/*
 * Builds a one-line list cell that shows a bound label and value pair, with the label in an
 * inactive theme color and the value in an active one.
 */
namespace LantaVel.Forms.Views
{
    using Rg.Plugins.Popup.Pages;
    using global::LantaVel.Forms.Models;
    using global::LantaVel.Forms.ViewModels;
    using Xamarin.Forms;

    public partial class DetailPopup : PopupPage
    {
        private static ViewCell CreateExtraInfoCell()
        {
            var formattedText = new FormattedString();

            var labelSpan = new Span();
            // nameof yields only the member name, so the binding paths are "label" and "value".
            // They resolve against whatever binding context the cell receives.
            labelSpan.SetBinding(Span.TextProperty, nameof(jsonExtrainfo.label));
            // A dynamic resource keeps tracking its key, so the color follows theme changes at
            // runtime.
            labelSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
            labelSpan.FontSize = 14;
            formattedText.Spans.Add(labelSpan);

            // This plain space keeps the label and value apart.
            var separatorSpan = new Span { Text = " " };
            separatorSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
            separatorSpan.FontSize = 14;
            formattedText.Spans.Add(separatorSpan);

            var valueSpan = new Span();
            valueSpan.SetBinding(Span.TextProperty, nameof(jsonExtrainfo.value));
            valueSpan.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");
            valueSpan.FontSize = 14;
            formattedText.Spans.Add(valueSpan);

            // One line with tail truncation cuts long values short so the text fits the fixed
            // 22-unit row.
            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FormattedText = formattedText
            };

            return new ViewCell
            {
                Height = 22d,
                View = label
            };
        }
    }
}
