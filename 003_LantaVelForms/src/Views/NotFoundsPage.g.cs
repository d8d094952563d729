#pragma warning disable 1591

using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Buttons;
using Syvatec.Forms.Converters;
using LantaVel.Forms.Resources;
using Xamarin.Forms;

namespace LantaVel.Forms.Views {
    /// <summary>
    /// NotFoundsPage
    /// </summary>
    public partial class NotFoundsPage : global::Xamarin.Forms.ContentPage, global::Syvatec.Forms.Services.ICanCancelClosePage, global::Syvatec.Forms.ViewModels.IPageHasViewModel, global::Syvatec.Forms.ViewModels.IFABPage {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            var inverter = new NegateBooleanConverter();
            var pageResources = new ResourceDictionary();

            var rootGrid = new Grid();
            MainGrid = new Grid();
            pullToRefresh = new SfPullToRefresh();
            ListView = new SfListView();
            FAB = new SfButton();

            var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("MainGrid", MainGrid);
            if (MainGrid.StyleId == null) MainGrid.StyleId = "MainGrid";
            nameScope.RegisterName("pullToRefresh", pullToRefresh);
            if (pullToRefresh.StyleId == null) pullToRefresh.StyleId = "pullToRefresh";
            nameScope.RegisterName("ListView", ListView);
            if (ListView.StyleId == null) ListView.StyleId = "ListView";
            nameScope.RegisterName("FAB", FAB);
            if (FAB.StyleId == null) FAB.StyleId = "FAB";

            pageResources.Add("inverter", inverter);
            Shell.SetTabBarIsVisible(this, false);
            SetDynamicResource(BackgroundColorProperty, "PrimaryVariant");
            Appearing += ContentPage_Appearing;
            Disappearing += ContentPage_Disappearing;
            Resources.Add(pageResources);

            var detailTemplate = new DataTemplate();
            var detailTemplateLoader = new DetailTemplateLoader();
            detailTemplateLoader.parentValues = new object[] { detailTemplate, this };
            detailTemplateLoader.root = this;
            ((global::Xamarin.Forms.Internals.IDataTemplate)detailTemplate).LoadTemplate = detailTemplateLoader.LoadDataTemplate;
            Resources.Add("detailTemplate", detailTemplate);

            var rightSwipeTemplate = new DataTemplate();
            var rightSwipeTemplateLoader = new RightSwipeTemplateLoader();
            rightSwipeTemplateLoader.parentValues = new object[] { rightSwipeTemplate, this };
            rightSwipeTemplateLoader.root = this;
            ((global::Xamarin.Forms.Internals.IDataTemplate)rightSwipeTemplate).LoadTemplate = rightSwipeTemplateLoader.LoadDataTemplate;
            Resources.Add("RightSwipeTemplate", rightSwipeTemplate);

            var titleBar = new StackLayout();
            titleBar.Style = (Style)Application.Current.Resources["TITLEVIEW"];
            titleBar.SetDynamicResource(BackgroundColorProperty, "SurfacePrimary");

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Title", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage), 1)));
            titleLabel.Style = (Style)Application.Current.Resources["TITLE"];
            titleBar.Children.Add(titleLabel);

            var addBarcodeButton = new SfButton();
            addBarcodeButton.SetBinding(IsVisibleProperty, new Binding("IsSupervisor"));
            addBarcodeButton.Style = (Style)Application.Current.Resources["TOOLBAR"];
            addBarcodeButton.HorizontalOptions = LayoutOptions.EndAndExpand;
            addBarcodeButton.Margin = new Thickness(0);
            addBarcodeButton.Clicked += AddBarcode_Clicked;
            addBarcodeButton.Text = "\uE145";
            titleBar.Children.Add(addBarcodeButton);

            var titleView = new StackLayout();
            titleView.Children.Add(titleBar);
            Shell.SetTitleView(this, titleView);

            rootGrid.SetDynamicResource(BackgroundColorProperty, "Background");
            MainGrid.Opacity = 0;
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("72") });

            var emptyContainer = new Grid();
            emptyContainer.Margin = new Thickness(0);
            emptyContainer.Padding = new Thickness(0);

            var emptyView = new Grid();
            emptyView.SetBinding(IsVisibleProperty, new Binding("HasItems", converter: inverter));

            var emptyIcon = new Label();
            emptyIcon.Text = "\uEA76";
            emptyIcon.Style = (Style)Application.Current.Resources["ICON"];
            emptyIcon.FontSize = 48;
            emptyIcon.SetDynamicResource(Label.TextColorProperty, "OnSurface_Disabled");
            emptyIcon.HeightRequest = 48;
            emptyIcon.WidthRequest = 48;
            emptyIcon.HorizontalOptions = LayoutOptions.Center;
            emptyIcon.VerticalOptions = LayoutOptions.Center;
            emptyView.Children.Add(emptyIcon);

            var emptyText = new Label();
            emptyText.Text = AppResources.ListIsEmpty;
            emptyText.SetDynamicResource(Label.TextColorProperty, "OnSurface_Disabled");
            emptyText.FontSize = 14;
            emptyText.HorizontalOptions = LayoutOptions.Center;
            emptyText.VerticalOptions = LayoutOptions.Center;
            emptyText.Margin = new Thickness(0, 80, 0, 0);
            emptyView.Children.Add(emptyText);

            emptyContainer.Children.Add(emptyView);
            MainGrid.Children.Add(emptyContainer);

            Grid.SetRow(pullToRefresh, 0);
            Grid.SetRowSpan(pullToRefresh, 2);
            pullToRefresh.SetBinding(IsVisibleProperty, new Binding("HasItems"));
            pullToRefresh.SetValue(SfPullToRefresh.ProgressBackgroundColorProperty, Color.Transparent);
            pullToRefresh.SetDynamicResource(SfPullToRefresh.ProgressStrokeColorProperty, "Secondary");
            pullToRefresh.SetValue(SfPullToRefresh.ProgressStrokeWidthProperty, 10d);
            pullToRefresh.SetValue(SfPullToRefresh.RefreshContentHeightProperty, 50d);
            pullToRefresh.SetValue(SfPullToRefresh.RefreshContentWidthProperty, 50d);
            pullToRefresh.SetValue(SfPullToRefresh.TransitionModeProperty, TransitionType.Push);
            pullToRefresh.SetValue(SfPullToRefresh.IsRefreshingProperty, false);

            ListView.SetValue(SfListView.ItemsSourceChangeCachingStrategyProperty, ItemsSourceChangeCachingStrategy.RecycleItems);
            ListView.SetBinding(SfListView.ItemsSourceProperty, new Binding("ItemsSource"));
            ListView.SetValue(SfListView.ItemSizeProperty, 104d);
            ListView.SetValue(SfListView.SelectionModeProperty, Syncfusion.ListView.XForms.SelectionMode.Multiple);
            ListView.SetDynamicResource(SfListView.SelectionBackgroundColorProperty, "Background");
            ListView.SetDynamicResource(BackgroundColorProperty, "Background");
            ListView.SetValue(SfListView.AllowSwipingProperty, true);
            ListView.Swiping += ListView_Swiping;
            ListView.SwipeEnded += ListView_SwipeEnded;
            ListView.SetValue(SfListView.SwipeThresholdProperty, 56d);
            ListView.SetBinding(SfListView.SwipeOffsetProperty, new Binding("SwipeWidthAction"));
            ListView.ItemTemplate = detailTemplate;
            ListView.ItemTapped += ListView_ItemTapped;
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.SetValue(SfPullToRefresh.PullableContentProperty, ListView);
            MainGrid.Children.Add(pullToRefresh);

            var fabRow = new Grid();
            Grid.SetRow(fabRow, 1);
            fabRow.SetBinding(IsVisibleProperty, new Binding("IsSupervisor"));
            FAB.Style = (Style)Application.Current.Resources["FABScan"];
            FAB.Clicked += FAB_Clicked;
            FAB.SetBinding(IsVisibleProperty, new Binding("BarcodeReaderAvailable"));
            fabRow.Children.Add(FAB);
            MainGrid.Children.Add(fabRow);

            rootGrid.Children.Add(MainGrid);
            Content = rootGrid;
        }

        private Grid MainGrid;
        private SfPullToRefresh pullToRefresh;
        private SfListView ListView;
        private SfButton FAB;

        /// <summary>One product of the not-found list: its image, brand, description, colour and size.</summary>
        private sealed class DetailTemplateLoader
        {
            internal object[] parentValues;
            internal NotFoundsPage root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid { HeightRequest = 104d, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(100d) }, new ColumnDefinition { Width = GridLength.Star } } };
                grid.SetDynamicResource(BackgroundColorProperty, "Surface");
                var noImage = new Label { Text = "\uE3B3", Style = root.FindStyle("ICON"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                noImage.SetBinding(IsVisibleProperty, new Binding("noimage"));
                grid.Children.Add(noImage);
                var image = new Image { Aspect = Aspect.AspectFit };
                image.SetBinding(Image.SourceProperty, new Binding("image"));
                grid.Children.Add(image);
                var details = new StackLayout { Spacing = 0d };
                Grid.SetColumn(details, 1);
                foreach (var path in new[] { "overline", "title", "subtitle", "size" })
                {
                    var label = new Label();
                    label.SetBinding(Label.TextProperty, new Binding(path));
                    if (path == "size")
                        label.SetBinding(IsVisibleProperty, new Binding("size_isvisible"));
                    details.Children.Add(label);
                }
                grid.Children.Add(details);
                return grid;
            }
        }

        /// <summary>The swipe action of a row: the delete button that opens the product to remove it from the list.</summary>
        private sealed class RightSwipeTemplateLoader
        {
            internal object[] parentValues;
            internal NotFoundsPage root;

            internal object LoadDataTemplate() => root.CreateDeleteTemplate().CreateContent();
        }
    }
}
