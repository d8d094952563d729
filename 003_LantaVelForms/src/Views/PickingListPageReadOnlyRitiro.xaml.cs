/*
 * Shows a picking list's lines read-only, with a view model built from the master record and the
 * list itself. Tapping a row makes that detail the view model's current one. The first close
 * attempt unlocks the list through the service, hides through Syvatec and returns false. Every
 * later attempt returns true, so the unlock runs once. StartUpdating hides the content and
 * EndUpdating fades it back, so they pair around a refresh.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Services;

namespace LantaVel.Forms.Views
{
    public partial class PickingListPageReadOnlyRitiro : ContentPage, IPageHasViewModel, ICanCancelClosePage
    {
        public ViewModels.PickingListViewModel ViewModel { get; }
        /// <summary>
        /// Set by the first CheckIfClose call and never reset, so the unlock and the hide happen at
        /// most once per page instance.
        /// </summary>
        bool closing;

        /// <summary>A list waiting for its customer: its lines, read only, and the confirmation of the collection.</summary>
        public PickingListPageReadOnlyRitiro(Models.jsonPickinglistmaster master, Models.jsonPickinglist pl)
        {
            InitializeComponent();
            // Each row of the extra-info list gets a fresh cell built by LoadDataTemplate.
            ExtraInfo.ItemTemplate = new DataTemplate(() => new cx.cy().LoadDataTemplate());
            // One view model instance is both the exposed property and the binding context, so
            // bindings and code-behind share its state.
            BindingContext = ViewModel = new ViewModels.PickingListViewModel(this, master, pl);
        }

        /// <summary>
        /// An item that is not a jsonPickinglistdetail sets Current to null through the as cast.
        /// </summary>
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e) => ViewModel.Current = e.Item as Models.jsonPickinglistdetail;

        public async System.Threading.Tasks.Task<bool> CheckIfClose()
        {
            if (closing)
                return true;
            closing = true;
            // The unlock is awaited first, so the hide only starts after it completes.
            await Services.SyvatecService.UnLock(ViewModel.Root.pickinglist);
            await Syvatec.Forms.Syvatec.Hide();
            return false;
        }

        public async System.Threading.Tasks.Task OnAppeared() => IsEnabled = true;

        public void StartUpdating() => Content.Opacity = 0;

        /// <summary>
        /// Fades from the zero opacity set by StartUpdating to fully visible over 200 ms.
        /// </summary>
        public async void EndUpdating() => await Content.FadeTo(1, 200, Easing.Linear);

        private sealed partial class cx
        {
            internal sealed partial class cy
            {
                internal object LoadDataTemplate()
                {
                    // A row reads as label, space, value. The first two use the inactive colour
                    // and the value uses the active one. Dynamic resources let the colours follow
                    // resource changes.
                    Span labelSpan = new Span
                    {
                        FontSize = 14
                    };
                    // The path resolves against each item in the list, so items need a label and a
                    // value property.
                    labelSpan.SetBinding(Span.TextProperty, "label");
                    ((IDynamicResourceHandler)labelSpan).SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");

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
                    formattedString.Spans.Add(labelSpan);
                    formattedString.Spans.Add(separatorSpan);
                    formattedString.Spans.Add(valueSpan);

                    // MaxLines 1 keeps the text on one line so it fits the fixed 22-unit cell
                    // height.
                    Label label = new Label
                    {
                        VerticalTextAlignment = TextAlignment.End,
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        FormattedText = formattedString
                    };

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
