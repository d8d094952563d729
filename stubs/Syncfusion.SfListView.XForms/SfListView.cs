// Stand-in for Syncfusion's SfListView: it lays its ItemsSource out through its ItemTemplate, and a tap or a
// swipe on a row (Tap, Swipe) raises ItemTapped, Swiping and SwipeEnded; a row left swiped open shows the swipe template of its direction.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum ItemsSourceChangeCachingStrategy { RecycleItems, ClearItems }
    public enum AutoFitMode { None, Height, DynamicHeight }
    public enum SelectionMode { None, Single, Multiple }
    public enum SwipeDirection { Left, Right }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
        public int ItemIndex { get; set; }
    }

    public class SwipingEventArgs : EventArgs
    {
        public object ItemData { get; set; }
        public SwipeDirection SwipeDirection { get; set; }
        public double SwipeOffSet { get; set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
        public SwipeDirection SwipeDirection { get; set; }
        public double SwipeOffset { get; set; }
    }

    public class SfListView : ContentView
    {
        static BindableProperty Create<T>(string name, T value = default) =>
            BindableProperty.Create(name, typeof(T), typeof(SfListView), value, propertyChanged: (b, o, n) => ((SfListView)b).Layout());

        public static readonly BindableProperty ItemsSourceProperty = Create<IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty ItemTemplateProperty = Create<DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty ItemsSourceChangeCachingStrategyProperty = Create(nameof(ItemsSourceChangeCachingStrategy), ItemsSourceChangeCachingStrategy.RecycleItems);
        public static readonly BindableProperty ItemSizeProperty = Create(nameof(ItemSize), 48d);
        public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), SelectionMode.Single);
        public static readonly BindableProperty SelectionBackgroundColorProperty = Create(nameof(SelectionBackgroundColor), Color.Default);
        public static readonly BindableProperty AllowSwipingProperty = Create(nameof(AllowSwiping), false);
        public static readonly BindableProperty SwipeThresholdProperty = Create(nameof(SwipeThreshold), 0d);
        public static readonly BindableProperty SwipeOffsetProperty = Create(nameof(SwipeOffset), 0d);

        readonly StackLayout rows = new StackLayout { Spacing = 0 };

        public SfListView() => Content = new ScrollView { Content = rows };

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ItemsSourceChangeCachingStrategy ItemsSourceChangeCachingStrategy { get => (ItemsSourceChangeCachingStrategy)GetValue(ItemsSourceChangeCachingStrategyProperty); set => SetValue(ItemsSourceChangeCachingStrategyProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }
        public double SwipeThreshold { get => (double)GetValue(SwipeThresholdProperty); set => SetValue(SwipeThresholdProperty, value); }
        public double SwipeOffset { get => (double)GetValue(SwipeOffsetProperty); set => SetValue(SwipeOffsetProperty, value); }
        public AutoFitMode AutoFitMode { get; set; }
        public DataTemplate LeftSwipeTemplate { get; set; }
        public DataTemplate RightSwipeTemplate { get; set; }

        /// <summary>The swipe template's view of the row left swiped, while it stays open.</summary>
        public View SwipeView { get; private set; }
        public object SwipedItem { get; private set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SwipingEventArgs> Swiping;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public IList Items => ItemsSource?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();

        void Layout()
        {
            BindableLayout.SetItemTemplate(rows, ItemTemplate);
            BindableLayout.SetItemsSource(rows, ItemsSource);
        }

        /// <summary>
        /// Only raises ItemTapped: the item is neither selected nor coloured, whereas Syncfusion
        /// selects a tapped item as SelectionMode allows and paints it with
        /// SelectionBackgroundColor.
        /// </summary>
        public void Tap(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item, ItemIndex = Items.IndexOf(item) });

        /// <summary>A finger dragged across the row by offset, then lifted.</summary>
        public void Swipe(object item, SwipeDirection direction, double offset)
        {
            if (!AllowSwiping)
                return;
            Swiping?.Invoke(this, new SwipingEventArgs { ItemData = item, SwipeDirection = direction, SwipeOffSet = offset });
            var ended = new SwipeEndedEventArgs { ItemData = item, SwipeDirection = direction, SwipeOffset = offset };
            SwipedItem = item;
            SwipeEnded?.Invoke(this, ended);
            var template = direction == SwipeDirection.Right ? RightSwipeTemplate : LeftSwipeTemplate;
            if (SwipedItem != null && template != null)
            {
                // The swipe view gets its item and parent but is never added to the rows, so
                // nothing shows on screen; Syncfusion lays the swipe template out beside the
                // swiped row, up to SwipeOffset wide.
                SwipeView = (View)template.CreateContent();
                SwipeView.BindingContext = item;
                SwipeView.Parent = this;
            }
        }

        public void ResetSwipe(bool animate)
        {
            // animate is ignored and the swipe closes at once; Syncfusion slides the row back,
            // animated when animate is true.
            SwipedItem = null;
            SwipeView = null;
        }
    }
}
