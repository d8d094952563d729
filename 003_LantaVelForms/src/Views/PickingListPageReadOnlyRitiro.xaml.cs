using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Services;

namespace LantaVel.Forms.Views
{
    public partial class PickingListPageReadOnlyRitiro : ContentPage, IPageHasViewModel, ICanCancelClosePage
    {
        private sealed partial class cx
        {
            internal sealed partial class cy
            {
                internal object LoadDataTemplate()
                {
                    // Dynamic resources follow theme changes at runtime.
                    Span labelSpan = new Span
                    {
                        FontSize = 14
                    };
                    // Binds to the row item's "label" property, so each item in the list must
                    // expose "label" and "value" members.
                    labelSpan.SetBinding(Span.TextProperty, "label");
                    ((IDynamicResourceHandler)labelSpan).SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

                    // The single-space span keeps caption and value apart; without it they run
                    // together.
                    Span separatorSpan = new Span
                    {
                        Text = " ",
                        FontSize = 14
                    };
                    ((IDynamicResourceHandler)separatorSpan).SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

                    Span valueSpan = new Span
                    {
                        FontSize = 14
                    };
                    valueSpan.SetBinding(Span.TextProperty, "value");
                    ((IDynamicResourceHandler)valueSpan).SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");

                    FormattedString formattedString = new FormattedString();
                    // Spans render in the order they are added, so caption, space, value must stay
                    // in this order.
                    formattedString.Spans.Add(labelSpan);
                    formattedString.Spans.Add(separatorSpan);
                    formattedString.Spans.Add(valueSpan);

                    Label label = new Label
                    {
                        VerticalTextAlignment = TextAlignment.End,
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        FormattedText = formattedString
                    };

                    // Fixed 22-unit row height suits one line of 14-size text; if MaxLines or
                    // FontSize grow, this height must grow with them or the text gets clipped.
                    ViewCell viewCell = new ViewCell
                    {
                        Height = 22d,
                        View = label
                    };
                    return viewCell;
                }
            }
        }
    }
}
