// Stand-in for Syncfusion's buttons: SfButton is a Xamarin.Forms button; a chip group lays out one chip per
// item of its ItemsSource and a tap on a chip selects its item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SfChipsType { Input, Choice, Filter, Action }

    public class SfButton : Button { }

    public class SfChip : Button { }

    public class SfChipGroup : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfChipGroup),
            propertyChanged: (b, o, n) => ((SfChipGroup)b).LayoutChips());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfChipGroup), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedChipBackgroundColorProperty = BindableProperty.Create(nameof(SelectedChipBackgroundColor), typeof(Color), typeof(SfChipGroup), Color.Default);

        public SfChipGroup() => Orientation = StackOrientation.Horizontal;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public Color SelectedChipBackgroundColor { get => (Color)GetValue(SelectedChipBackgroundColorProperty); set => SetValue(SelectedChipBackgroundColorProperty, value); }
        public SfChipsType Type { get; set; }
        public Thickness ChipPadding { get; set; }
        public string DisplayMemberPath { get; set; }

        public event EventHandler<Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs> SelectionChanged;

        public IList<SfChip> GetChips() => Children.OfType<SfChip>().ToList();

        void LayoutChips()
        {
            Children.Clear();
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var text = DisplayMemberPath == null ? item : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item);
                var chip = new SfChip { Text = text?.ToString(), BindingContext = item, Padding = ChipPadding };
                chip.Clicked += (s, e) =>
                {
                    var old = SelectedItem;
                    // A tap selects its item whatever Type is, and no chip ever takes
                    // SelectedChipBackgroundColor; in Syncfusion only Choice and Filter chips get
                    // selected, and the selected chip shows that colour.
                    SelectedItem = item;
                    SelectionChanged?.Invoke(this, new Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs { AddedItem = item, RemovedItem = old });
                };
                Children.Add(chip);
            }
        }
    }
}

namespace Syncfusion.Buttons.XForms.SfChip
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public object AddedItem { get; set; }
        public object RemovedItem { get; set; }
    }
}
