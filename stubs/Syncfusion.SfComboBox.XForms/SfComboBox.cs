// Stand-in for Syncfusion's SfComboBox: it holds its DataSource and lays its items out.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    /// <summary>
    /// Lays every item out at once; Syncfusion shows one field with a drop-down list.
    /// </summary>
    public class SfComboBox : StackLayout
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox),
            propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(b, (IEnumerable)n));

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayMemberPath { get; set; }
        public DataTemplate DropDownHeaderTemplate { get; set; }

        public DataTemplate HeaderTemplate { get; set; }
    }
}
