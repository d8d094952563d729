// Stand-in for Syncfusion's SfBackdropPage: a page that really holds its back and front layers and shows
// one of them as IsBackLayerRevealed says; like the real one it starts with its reveal button in the toolbar.
using Xamarin.Forms;

namespace Syncfusion.XForms.Backdrop
{
    public enum RevealOption { Auto, Fill }

    public class BackdropBackLayer : ContentView { }

    public class BackdropFrontLayer : ContentView { }

    public class SfBackdropPage : ContentPage
    {
        public static readonly BindableProperty IsBackLayerRevealedProperty = BindableProperty.Create(nameof(IsBackLayerRevealed), typeof(bool), typeof(SfBackdropPage), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfBackdropPage)b).ShowLayer());

        BackdropBackLayer backLayer;
        BackdropFrontLayer frontLayer;

        public SfBackdropPage()
        {
            ToolbarItems.Add(new ToolbarItem { Command = new Command(() => IsBackLayerRevealed = !IsBackLayerRevealed) });
            Content = new Grid();
        }

        public bool IsBackLayerRevealed { get => (bool)GetValue(IsBackLayerRevealedProperty); set => SetValue(IsBackLayerRevealedProperty, value); }
        public RevealOption BackLayerRevealOption { get; set; }
        public BackdropBackLayer BackLayer { get => backLayer; set { backLayer = value; ((Grid)Content).Children.Add(value); ShowLayer(); } }
        public BackdropFrontLayer FrontLayer { get => frontLayer; set { frontLayer = value; ((Grid)Content).Children.Add(value); ShowLayer(); } }

        void ShowLayer()
        {
            if (frontLayer != null)
                frontLayer.IsVisible = !IsBackLayerRevealed;
        }
    }
}
