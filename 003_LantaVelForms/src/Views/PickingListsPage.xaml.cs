/*
 * Lists picking lists for the selected tab and lets the user narrow them with a filter picker and
 * a search box, both of which write into the view model's Filter or Search before asking it to
 * refresh. Tapping a row locks that list, loads it, and pushes a page chosen from the list's tab,
 * contents and delivery details. Rows are built by a selector that picks one of two cell templates
 * per item; the ec template builds its cell entirely in code. The filter choices are rebuilt on
 * start, on each tab change and on every "NewPL" message. A busy flag keeps overlapping taps from
 * opening two lists at once.
 */
using System.Linq;
using LantaVel.Forms;
using Xamarin.Forms;
namespace LantaVel.Forms.Views
{
    public partial class PickingListsPage : global::Xamarin.Forms.ContentPage, global::Syvatec.Forms.ViewModels.IPageHasViewModel, global::Syvatec.Forms.ViewModels.IFABPage
    {
        /// <summary>
        /// The page passes itself to the view model, and the same instance becomes the
        /// BindingContext, so XAML bindings and this code-behind share one object.
        /// </summary>
        public ViewModels.PickingListsViewModel ViewModel { get; }
        /// <summary>
        /// True while a tapped list is being locked and loaded; taps that arrive meanwhile are
        /// ignored.
        /// </summary>
        bool busy;

        public PickingListsPage()
        {
            InitializeComponent();
            // ViewModel must be assigned before SetFilters runs, because SetFilters reads its
            // TabSelected and Filter.
            BindingContext = ViewModel = new ViewModels.PickingListsViewModel(this);
            ListView.ItemTemplate = new RowTemplateSelector();
            // Fills the picker once for the initial tab; the handler on the next line repeats this
            // on every tab switch.
            SetFilters();
            ViewModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(ViewModel.TabSelected)) SetFilters(); };
            // Any change to Query runs ApplySearch, so code that only sets Query still gets the
            // search applied.
            SearchBox.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(SearchBox.Query)) ApplySearch(SearchBox.Query); };
            // Every "NewPL" message on the hub reloads the lists and rebuilds the filter choices
            // through EngageSetup.
            MessagingCenter.Subscribe<object>(Syvatec.Forms.Services.SyvatecService.MessageHub, "NewPL", sender => EngageSetup());
        }

        /// <summary>Tabs 0 and 2 show a list's destination, tab 1 (waiting for the customer) its customer.</summary>
        sealed class RowTemplateSelector : DataTemplateSelector
        {
            /// <summary>
            /// Each DataTemplate factory creates a new ec and builds a fresh cell whenever the list
            /// asks for one.
            /// </summary>
            readonly DataTemplate toDo = new DataTemplate(() => new ec().LoadDataTemplate());
            readonly DataTemplate customer = new DataTemplate(() => new ed().LoadDataTemplate());

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
                (item as Models.jsonPickinglistmaster)?.tab == 1 ? customer : toDo;
        }

        public SearchBoxVisibility GetSearchBoxVisibility() => SearchBox.SearchBoxVisibility;

        /// <summary>The setup or the lists changed: show LantaVel.PickingListItems again.</summary>
        public void EngageSetup() => Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
        {
            // Refresh runs first, then SetFilters rebuilds the choices from the current
            // PickingListItems and keeps the chosen filter only if it is still offered.
            ViewModel.Refresh();
            SetFilters();
        });

        /// <summary>The search typed on the home page: shown in this tab's search box, which applies it.</summary>
        public async void SetSearch(string search)
        {
            // Setting Query triggers the handler in the constructor, which applies the search, so
            // no direct ApplySearch call is needed.
            SearchBox.Query = search;
            await Shell.Current.GoToAsync("//main/pickinglists");
        }

        /// <summary>The search box's text applied to the lists; an empty one hides the box and shows all.</summary>
        void ApplySearch(string search)
        {
            // Matching text is stored lowercased, and null becomes empty; for example "AB12" is
            // stored as "ab12".
            ViewModel.Search = search?.ToLower() ?? string.Empty;
            SearchBox.SearchBoxVisibility = string.IsNullOrEmpty(search) ? SearchBoxVisibility.Hidden : SearchBoxVisibility.Expanded;
            ViewModel.Refresh();
        }

        /// <summary>Tab 0 filters by the overlines of its lists, the other tabs by status; the empty choice shows all.</summary>
        void SetFilters()
        {
            // The choice is read before the options are replaced, because
            // FilterPicker_SelectedIndexChanged overwrites ViewModel.Filter whenever the picker's
            // selection changes.
            var chosen = ViewModel.Filter;
            // The empty string always comes first and stands for no filter. For example, tab 0
            // lists with overlines "A", "B", "A" give the options "", "A", "B".
            FilterPicker.ItemsSource = new[] { string.Empty }.Concat(ViewModel.TabSelected == 0
                ? LantaVel.PickingListItems.Where(i => i.tab == 0).Select(i => i.overline).Distinct()
                : Models.jsonPickinglistmaster.PickingListStatus).ToList();
            // When the previous choice is no longer offered, the selection becomes null, which the
            // handler below turns into an empty filter.
            FilterPicker.SelectedItem = FilterPicker.ItemsSource.Contains(chosen) ? chosen : null;
        }

        void FilterPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A null selection becomes an empty string, so the view model never receives a null
            // filter.
            ViewModel.Filter = FilterPicker.SelectedItem as string ?? string.Empty;
            ViewModel.Refresh();
        }

        /// <summary>Locks the list for this device, loads it and opens the page that fits it.</summary>
        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Pattern matching both rejects items that are not list masters and binds master for
            // the code below.
            if (busy || !(e.Item is Models.jsonPickinglistmaster master))
                return;
            busy = true;
            // Loading happens only if the lock call returns true; GetPickingList hands the loaded
            // list to the callback, which pushes the matching page.
            if (await Services.SyvatecService.Lock(master.pickinglist))
                await Services.SyvatecService.GetPickingList(master.pickinglist, async pl => await Navigation.PushAsync(PageFor(master, pl)));
            // The flag is cleared whether or not the lock succeeded, so a refused lock does not
            // block later taps.
            busy = false;
        }

        /// <summary>Associated lists open the global page; tab 0 is picked, tab 1 waits for the customer; a home delivery
        /// waiting in tab 2 gets its parcel's tracking number; the rest is read only.</summary>
        static Page PageFor(Models.jsonPickinglistmaster master, Models.jsonPickinglist pl)
        {
            // The checks run in order. A list without products opens the global page whatever its
            // tab, so this test must stay first.
            if (pl.products == null)
                return new GlobalPickingListPage(master, pl);
            if (master.tab == 0)
                return new PickingListPage(master, pl);
            if (master.tab == 1)
                return new PickingListPageReadOnlyRitiro(master, pl);
            // This is reached only for tabs other than 0 and 1. The tracking page receives just
            // the order code, not the loaded list.
            if (master.deliverymethod == 2 && string.IsNullOrEmpty(master.destinationstore))
                return new PickingListPageSaveTracking(master.ordercode);
            // The read-only page gets its binding context here, built from the page itself, the
            // master and the loaded list.
            var page = new PickingListPageReadOnly();
            page.BindingContext = new ViewModels.PickingListViewModel(page, master, pl);
            return page;
        }

        /// <summary>
        /// Left empty, so both arguments are ignored and this page shows no floating button.
        /// </summary>
        public void ShowFAB(bool visible, bool internal_set = true) { }

        /// <summary>
        /// Has no await, so Refresh runs synchronously and the returned task is already complete.
        /// </summary>
        public async System.Threading.Tasks.Task OnAppeared() => ViewModel.Refresh();

        /// <summary>
        /// Hides the grid at once; EndUpdating brings it back with a 200 ms linear fade.
        /// </summary>
        public void StartUpdating() => MainGrid.Opacity = 0;

        public async void EndUpdating() => await MainGrid.FadeTo(1, 200, Easing.Linear);
    }
}
namespace LantaVel.Forms.Views
{
    public partial class PickingListsPage 
    {
        private sealed partial class ec
        {
            /// <summary>
            /// The cell is 84 units high, on a grid of 4 rows (14, 16, star, 1) by 5 columns (16,
            /// 40, 16, star, 16). The circle, icon and dot share column 1 across rows 1–2, while
            /// the header, invoice icon and titles sit in column 3.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                cell.Height = 84d;

                var root = new Grid();
                root.HorizontalOptions = LayoutOptions.Fill;
                root.VerticalOptions = LayoutOptions.Fill;
                root.Margin = new Thickness(0d);
                root.Padding = new Thickness(0d);
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(14) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

                // A 40 by 40 box with corner radius 20 renders as a circle whose fill comes from
                // priority_color.
                var priorityCircle = new BoxView();
                priorityCircle.SetBinding(VisualElement.BackgroundColorProperty, "priority_color");
                Grid.SetRow(priorityCircle, 1);
                Grid.SetRowSpan(priorityCircle, 2);
                Grid.SetColumn(priorityCircle, 1);
                priorityCircle.WidthRequest = 40d;
                priorityCircle.HeightRequest = 40d;
                priorityCircle.CornerRadius = new CornerRadius(20);
                priorityCircle.VerticalOptions = LayoutOptions.Start;
                priorityCircle.HorizontalOptions = LayoutOptions.Center;
                root.Children.Add(priorityCircle);

                // Added after the circle, so the bound icon text draws on top of it, pushed 8
                // units down from the top.
                var imageLabel = new Label();
                Grid.SetRow(imageLabel, 1);
                Grid.SetRowSpan(imageLabel, 2);
                Grid.SetColumn(imageLabel, 1);
                imageLabel.SetBinding(Label.TextProperty, "image");
                imageLabel.Style = GetStaticStyle("ICON");
                imageLabel.SetDynamicResource(Label.TextColorProperty, "Surface");
                imageLabel.HorizontalOptions = LayoutOptions.Center;
                imageLabel.Margin = new Thickness(0d, 8d, 0d, 0d);
                root.Children.Add(imageLabel);

                // The overline takes the remaining width and truncates at the tail, while meta
                // sizes to its text on the right.
                var headerGrid = new Grid();
                Grid.SetRow(headerGrid, 1);
                Grid.SetColumn(headerGrid, 3);
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var overlineLabel = new Label();
                overlineLabel.SetBinding(Label.TextProperty, "overline");
                overlineLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                overlineLabel.FontSize = 10d;
                overlineLabel.MaxLines = 1;
                overlineLabel.HorizontalOptions = LayoutOptions.Fill;
                overlineLabel.LineBreakMode = LineBreakMode.TailTruncation;
                overlineLabel.VerticalOptions = LayoutOptions.End;
                headerGrid.Children.Add(overlineLabel);

                var metaLabel = new Label();
                Grid.SetColumn(metaLabel, 1);
                metaLabel.SetBinding(Label.TextProperty, "meta");
                metaLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                metaLabel.FontSize = 12d;
                metaLabel.VerticalOptions = LayoutOptions.End;
                metaLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                metaLabel.HorizontalTextAlignment = TextAlignment.End;
                headerGrid.Children.Add(metaLabel);
                root.Children.Add(headerGrid);

                // Shares row 2, column 3 with the title stack; its visibility follows
                // invoicenodest, and it is added first, so the titles draw over it.
                var invoiceGrid = new Grid();
                Grid.SetRow(invoiceGrid, 2);
                Grid.SetColumn(invoiceGrid, 3);
                invoiceGrid.SetBinding(VisualElement.IsVisibleProperty, "invoicenodest");

                var invoiceIcon = new Label();
                invoiceIcon.Text = "\uE8B0";
                invoiceIcon.Style = GetStaticStyle("ICON");
                invoiceIcon.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                invoiceIcon.HorizontalOptions = LayoutOptions.End;
                invoiceIcon.VerticalOptions = LayoutOptions.Center;
                invoiceIcon.Margin = new Thickness(0d, 0d, 0d, 0d);
                invoiceGrid.Children.Add(invoiceIcon);
                root.Children.Add(invoiceGrid);

                var titleStack = new StackLayout();
                titleStack.Orientation = StackOrientation.Vertical;
                Grid.SetRow(titleStack, 2);
                Grid.SetColumn(titleStack, 3);
                titleStack.Spacing = 0d;

                var codeLabel = new Label();
                codeLabel.SetBinding(Label.TextProperty, "plcode");
                codeLabel.SetBinding(Label.TextColorProperty, "title_color");
                codeLabel.FontSize = 16d;
                titleStack.Children.Add(codeLabel);

                var subtitleLabel = new Label();
                subtitleLabel.SetBinding(Label.TextProperty, "subtitle");
                subtitleLabel.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
                subtitleLabel.FontSize = 14d;
                titleStack.Children.Add(subtitleLabel);
                root.Children.Add(titleStack);

                // Spans columns 3–4 in the 1-unit last row, so the line starts under the text
                // rather than at the row's left edge.
                var divider = new BoxView();
                Grid.SetRow(divider, 3);
                Grid.SetColumn(divider, 3);
                Grid.SetColumnSpan(divider, 2);
                divider.HorizontalOptions = LayoutOptions.FillAndExpand;
                divider.HeightRequest = 1d;
                divider.SetDynamicResource(BoxView.ColorProperty, "Divider");
                root.Children.Add(divider);

                // A 10 by 10 box with corner radius 5 sits at the right edge of column 1,
                // overlapping the circle, and is shown only when actionsite is true.
                var actionDot = new BoxView();
                Grid.SetColumn(actionDot, 1);
                Grid.SetRow(actionDot, 1);
                Grid.SetRowSpan(actionDot, 2);
                actionDot.HorizontalOptions = LayoutOptions.End;
                actionDot.VerticalOptions = LayoutOptions.Center;
                actionDot.Margin = new Thickness(0d);
                actionDot.SetBinding(VisualElement.IsVisibleProperty, "actionsite");
                actionDot.WidthRequest = 10d;
                actionDot.HeightRequest = 10d;
                actionDot.CornerRadius = new CornerRadius(5);
                actionDot.BackgroundColor = Color.FromRgb(203, 18, 23);
                root.Children.Add(actionDot);

                cell.View = root;
                return cell;
            }

            /// <summary>
            /// Returns null when there is no current application, the key is missing, or the value
            /// is not a Style; a null Style leaves the label's default look.
            /// </summary>
            private static Style GetStaticStyle(string key)
            {
                object value = null;
                if (Application.Current != null)
                    Application.Current.Resources.TryGetValue(key, out value);
                return value as Style;
            }
        }
    }
}
