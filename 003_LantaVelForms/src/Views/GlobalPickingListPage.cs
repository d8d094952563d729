using System.Threading.Tasks;
using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;

namespace LantaVel.Forms.Views
{
    /// <summary>A list made of associated picking lists: each one a header row that opens onto its products.</summary>
    public partial class GlobalPickingListPage
    {
        public PickingListViewModel ViewModel { get; }

        public GlobalPickingListPage(jsonPickinglistmaster master, jsonPickinglist pl)
        {
            InitializeComponent();
            ListView.ItemTemplate = new RowTemplateSelector();
            BindingContext = ViewModel = new PickingListViewModel(this, master, pl);
        }

        sealed class RowTemplateSelector : DataTemplateSelector
        {
            readonly DataTemplate product = new DataTemplate(() => new aw().LoadDataTemplate());
            readonly DataTemplate associated = new DataTemplate(() =>
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(16, 8) };
                var code = new Label { FontAttributes = FontAttributes.Bold };
                code.SetBinding(Label.TextProperty, "plcode");
                var store = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
                store.SetBinding(Label.TextProperty, "overline");
                var date = new Label();
                date.SetBinding(Label.TextProperty, "meta");
                var arrow = new Label { Text = "\uE5CF" };
                arrow.SetBinding(VisualElement.RotationProperty, "rotation");
                row.Children.Add(code);
                row.Children.Add(store);
                row.Children.Add(date);
                row.Children.Add(arrow);
                return new ViewCell { View = row };
            });

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item is jsonAssociatedpl ? associated : product;
        }

        /// <summary>A header row opens its list and closes the others.</summary>
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is jsonAssociatedpl pl)
            {
                ViewModel.ShowDetail(pl);
                ViewModel.Refresh();
                ViewModel.OnPropertyChanged(pl);
            }
        }

        /// <summary>Back leaves the list to the other devices.</summary>
        protected override bool OnBackButtonPressed()
        {
            Services.SyvatecService.UnLock(ViewModel.Root.pickinglist);
            return base.OnBackButtonPressed();
        }

        public async Task OnAppeared() => IsEnabled = true;

        public void StartUpdating() => MainGrid.Opacity = 0;

        public async void EndUpdating() => await MainGrid.FadeTo(1, 200, Easing.Linear);
    }
}
