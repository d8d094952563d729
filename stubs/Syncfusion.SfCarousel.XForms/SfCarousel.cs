// Stand-in for Syncfusion's SfCarousel: it lays its ItemsSource out in a row through its ItemTemplate.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public enum ViewMode { Default, Linear }

    public class SfCarousel : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel),
            propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(b, (IEnumerable)n));

        public SfCarousel() => Orientation = StackOrientation.Horizontal;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => BindableLayout.GetItemTemplate(this); set => BindableLayout.SetItemTemplate(this, value); }
        /// <summary>
        /// ViewMode, EnableVirtualization, ItemWidth and ItemHeight are only stored here;
        /// Syncfusion arranges and sizes its items by them.
        /// </summary>
        public ViewMode ViewMode { get; set; }
        public bool EnableVirtualization { get; set; }
        public double ItemWidth { get; set; }
        public double ItemHeight { get; set; }
        public double ItemSpacing { get => Spacing; set => Spacing = value; }
    }
}
