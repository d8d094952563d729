/*
 * Builds the stock-check page's whole view tree in code: a backdrop whose back layer holds product
 * code and barcode entries plus a scan button, and whose front layer shows the product's image,
 * description, first-dimension choices and a list of second-dimension stock rows. Views get their
 * values and visibility by binding paths on the page's binding context. Three data templates are
 * registered in the page resources, and the stock row template looks up the other-store template
 * by its key.
 */
using FFImageLoading.Forms;
using Syncfusion.XForms.Backdrop;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LantaVel.Forms.Views
{
    public partial class CheckStocksPage : SfBackdropPage, Syvatec.Forms.ViewModels.IPageHasViewModel, Syvatec.Forms.Services.ICanCancelClosePage, Syvatec.Forms.ViewModels.IFABPage
    {
        /// <summary>
        /// Runs once per page, since adding the same resource key twice to a ResourceDictionary
        /// throws.
        /// </summary>
        private void InitializeComponent()
        {
            CheckStocksName = this;
            if (StyleId == null)
            {
                StyleId = "CheckStocksName";
            }

            // Resources
            Title = global::LantaVel.Forms.Resources.AppResources.CheckStocks;
            SetDynamicResource(BackgroundColorProperty, "Background");
            BackLayerRevealOption = RevealOption.Fill;
            Shell.SetNavBarHasShadow(this, false);
            Shell.SetTabBarIsVisible(this, false);
            SetBinding(IsBackLayerRevealedProperty, new Binding { Path = "IsBackLayerRevealed", Mode = BindingMode.TwoWay });

            // DataTemplates
            DataTemplate otherStoreTemplate = new DataTemplate();
            ((IDataTemplate)otherStoreTemplate).LoadTemplate = new OtherStoreTemplateLoader { parentValues = new object[] { otherStoreTemplate, this }, root = this }.LoadDataTemplate;
            Resources.Add("otherStoreTemplate", otherStoreTemplate);
            DataTemplate stockTemplate = new DataTemplate();
            ((IDataTemplate)stockTemplate).LoadTemplate = new StockTemplateLoader { parentValues = new object[] { stockTemplate, this }, root = this }.LoadDataTemplate;
            Resources.Add("stockTemplate", stockTemplate);
            DataTemplate colorImageTemplate = new DataTemplate();
            ((IDataTemplate)colorImageTemplate).LoadTemplate = new ColorImageTemplateLoader { parentValues = new object[] { colorImageTemplate, this }, root = this }.LoadDataTemplate;
            Resources.Add("colorImageTemplate", colorImageTemplate);

            // TITLE VIEW
            StackLayout stackTitleView = new StackLayout();
            StackLayout stackTitle = new StackLayout
            {
                Style = (Style)Application.Current.Resources["TITLEVIEW"]
            };
            stackTitle.SetDynamicResource(VisualElement.BackgroundColorProperty, "SurfacePrimary");
            Label labelTitle = new Label
            {
                Text = global::LantaVel.Forms.Resources.AppResources.CheckStocks,
                Style = (Style)Application.Current.Resources["TITLE"]
            };
            stackTitle.Children.Add(labelTitle);
            SfButton buttonCloseScan = new SfButton
            {
                Style = (Style)Application.Current.Resources["TOOLBAR"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0),
                Text = "\uE8B6"
            };
            buttonCloseScan.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "SearchIconIsVisible" });
            buttonCloseScan.SetBinding(SfButton.CommandProperty, new Binding { Path = "SearchCommand" });
            stackTitle.Children.Add(buttonCloseScan);
            stackTitleView.Children.Add(stackTitle);
            Shell.SetTitleView(this, stackTitleView);

            // BACK LAYER
            BackdropBackLayer backLayer = new BackdropBackLayer();
            ((IDynamicResourceHandler)backLayer).SetDynamicResource(BackdropBackLayer.BackgroundColorProperty, "SurfacePrimary");
            Grid gridBackLayer = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            gridBackLayer.SetDynamicResource(VisualElement.BackgroundColorProperty, "SurfacePrimary");
            MainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleId = "MainGrid"
            };
            MainGrid.SetBinding(VisualElement.IsEnabledProperty, new Binding { Path = "IsBackLayerRevealed" });
            StackLayout stackEntries = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 16)
            };
            // Product Code entry
            SfTextInputLayout inputProductCode = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["InputLayout_OnPrimary_LeadingViewInside"]
            };
            inputProductCode.SetBinding(SfTextInputLayout.HintProperty, new Binding { Path = "ProductCode.Label", Mode = BindingMode.OneWay });
            inputProductCode.SetBinding(SfTextInputLayout.ErrorTextProperty, new Binding { Path = "ProductCode.Error" });
            inputProductCode.SetBinding(SfTextInputLayout.HasErrorProperty, new Binding { Path = "ProductCode.HasError" });
            inputProductCode.ReserveSpaceForAssistiveLabels = true;
            StackLayout stackLeadingIconProductCode = new StackLayout();
            Label leadingIconProductCode = new Label
            {
                Text = "\uE86F",
                Style = (Style)Application.Current.Resources["ICON"]
            };
            leadingIconProductCode.SetBinding(Label.TextColorProperty,
                    new Binding
                    {
                        Path = "CurrentActiveColor",
                        Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SfTextInputLayout), 1)
                    });
            stackLeadingIconProductCode.Children.Add(leadingIconProductCode);
            inputProductCode.LeadingView = stackLeadingIconProductCode;
            Entry entryProductCode = new Entry
            {
                Style = (Style)Application.Current.Resources["Entry_OnPrimary"],
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                StyleId = "ecProductCode"
            };
            ecProductCode = entryProductCode;
            entryProductCode.SetBinding(Entry.TextProperty, new Binding { Path = "ProductCode.Value" });
            entryProductCode.TextChanged += ecProductCode_TextChanged;
            entryProductCode.Completed += ecProductCode_Completed;
            inputProductCode.InputView = entryProductCode;
            stackEntries.Children.Add(inputProductCode);
            // Product Bar Code entry
            SfTextInputLayout inputProductBarCode = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["InputLayout_OnPrimary_LeadingViewInside"]
            };
            inputProductBarCode.SetBinding(SfTextInputLayout.HintProperty, new Binding { Path = "ProductBarcode.Label", Mode = BindingMode.OneWay });
            inputProductBarCode.SetBinding(SfTextInputLayout.ErrorTextProperty, new Binding { Path = "ProductBarcode.Error" });
            inputProductBarCode.SetBinding(SfTextInputLayout.HasErrorProperty, new Binding { Path = "ProductBarcode.HasError" });
            inputProductBarCode.ReserveSpaceForAssistiveLabels = true;
            StackLayout stackLeadingIconProductBarCode = new StackLayout();
            Label leadingIconProductBarCode = new Label
            {
                Text = "\uEF6B",
                Style = (Style)Application.Current.Resources["ICON"]
            };
            leadingIconProductBarCode.SetBinding(Label.TextColorProperty,
                    new Binding
                    {
                        Path = "CurrentActiveColor",
                        Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SfTextInputLayout), 1)
                    });
            stackLeadingIconProductBarCode.Children.Add(leadingIconProductBarCode);
            inputProductBarCode.LeadingView = stackLeadingIconProductBarCode;
            Entry entryProductBarCode = new Entry
            {
                Style = (Style)Application.Current.Resources["Entry_OnPrimary"],
                Keyboard = Keyboard.Numeric,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                StyleId = "ecProductBarcode"
            };
            ecProductBarcode = entryProductBarCode;
            entryProductBarCode.SetBinding(Entry.TextProperty, new Binding { Path = "ProductBarcode.Value" });
            entryProductBarCode.TextChanged += ecProductBarcode_TextChanged;
            entryProductBarCode.Completed += ecProductBarcode_Completed;
            inputProductBarCode.InputView = entryProductBarCode;
            stackEntries.Children.Add(inputProductBarCode);
            MainGrid.Children.Add(stackEntries);
            // barcode scan FAB style button
            SfButton fabScan = new SfButton
            {
                Style = (Style)Application.Current.Resources["FABScan"],
                StyleId = "bFAB"
            };
            bFAB = fabScan;
            fabScan.Clicked += bFAB_Clicked;
            fabScan.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "BarcodeReaderAvailable" });
            MainGrid.Children.Add(fabScan);
            gridBackLayer.Children.Add(MainGrid);
            backLayer.Content = gridBackLayer;
            BackLayer = backLayer;

            // FRONT LAYER
            BackdropFrontLayer frontLayer = new BackdropFrontLayer();
            ((IDynamicResourceHandler)frontLayer).SetDynamicResource(BackdropFrontLayer.BackgroundColorProperty, "Elevation");
            Grid gridStockList = new Grid
            {
                Margin = new Thickness(0, 16, 0, 0),
                RowDefinitions = {  new RowDefinition { Height = new GridLength(56, GridUnitType.Absolute)},
                                    new RowDefinition { Height = new GridLength(0, GridUnitType.Auto)},
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}, },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(16, GridUnitType.Absolute) },
                                      new ColumnDefinition { Width = new GridLength(56, GridUnitType.Absolute) },
                                      new ColumnDefinition { Width = new GridLength(16, GridUnitType.Absolute) },
                                      new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                      new ColumnDefinition { Width = new GridLength(16, GridUnitType.Absolute) } }
            };
            gridStockList.SetDynamicResource(VisualElement.BackgroundColorProperty, "Elevation");
            gridStockList.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "HasProductStocks" });
            // product image
            Grid gridImage = new Grid();
            Grid.SetColumn(gridImage, 1);
            BoxView boxImageBackground = new BoxView();
            boxImageBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "ProductStocks.product.NoImage" });
            boxImageBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "OnSurface_Disabled");
            gridImage.Children.Add(boxImageBackground);
            Label labelImage = new Label
            {
                Text = "\uE3B3",
                Style = (Style)Application.Current.Resources["ICON"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            labelImage.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "ProductStocks.product.NoImage" });
            labelImage.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
            gridImage.Children.Add(labelImage);
            CachedImage imageWithImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 56,
                HeightRequest = 56,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true
            };
            imageWithImage.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "ProductStocks.product.HasImage" });
            imageWithImage.SetBinding(CachedImage.SourceProperty, new Binding { Path = "ProductStocks.product.Image" });
            gridImage.Children.Add(imageWithImage);
            gridStockList.Children.Add(gridImage);
            // product description
            StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(stackLayout, 3);
            Label labelDescription = new Label
            {
                FontSize = 16,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelDescription.SetBinding(Label.TextProperty, new Binding { Path = "ProductStocks.product.description" });
            labelDescription.SetDynamicResource(Label.TextColorProperty, "OnSurfacePrimary_Active");
            stackLayout.Children.Add(labelDescription);
            gridStockList.Children.Add(stackLayout);
            // dimensions 1
            StackLayout stackDimensions = new StackLayout();
            Grid.SetColumnSpan(stackDimensions, 5);
            Grid.SetRow(stackDimensions, 1);
            StackLayout stackColorDimension = new StackLayout();
            stackColorDimension.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "HasDimensions1WithImages" });
            Label labelDimension = new Label
            {
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(16, 8, 16, 0),
                StyleId = "lDimensions1HasImagesOrOnlyOne"
            };
            lDimensions1HasImagesOrOnlyOne = labelDimension;
            labelDimension.SetDynamicResource(Label.TextColorProperty, "OnSurfacePrimary_Inactive");
            Span spanDimensionDescription = new Span();
            spanDimensionDescription.SetBinding(Span.TextProperty, new Binding { Path = "Dimension1.Description" });
            Span spanDimensionCode = new Span();
            spanDimensionCode.SetBinding(Span.TextProperty, new Binding { Path = "Dimension1.Code" });
            labelDimension.FormattedText = new FormattedString
            {
                Spans =
                {
                    spanDimensionDescription,
                    new Span { Text = " (" },
                    spanDimensionCode,
                    new Span { Text = ")" },
                }
            };
            stackColorDimension.Children.Add(labelDimension);
            colorsCarousel = new Syncfusion.SfCarousel.XForms.SfCarousel
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(16, 8, 16, 4),
                HeightRequest = 34,
                ViewMode = Syncfusion.SfCarousel.XForms.ViewMode.Linear,
                EnableVirtualization = true,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ItemWidth = 32,
                ItemHeight = 32,
                ItemSpacing = 8,
                StyleId = "colorsCarousel"
            };
            colorsCarousel.SetBinding(VisualElement.WidthRequestProperty, new Binding { Source = this, Path = "BindingContext.MaxImageWidth" });
            colorsCarousel.SetBinding(Syncfusion.SfCarousel.XForms.SfCarousel.ItemsSourceProperty, new Binding { Path = "Dimensions1" });
            colorsCarousel.ItemTemplate = colorImageTemplate;
            stackColorDimension.Children.Add(colorsCarousel);
            stackDimensions.Children.Add(stackColorDimension);
            StackLayout stackDimensions1 = new StackLayout();
            stackDimensions1.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "HasDimensions1NoImages" });
            // description 2 selected
            Label labelDimension1 = new Label
            {
                Margin = new Thickness(16, 8, 16, 12),
                FontSize = 14
            };
            labelDimension1.SetBinding(Label.TextProperty, new Binding { Path = "ProductStocks.product.select_dimension1" });
            labelDimension1.SetDynamicResource(Label.TextColorProperty, "OnSurfacePrimary_Active");
            stackDimensions1.Children.Add(labelDimension1);
            scrollDimensions1 = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = new Thickness(16, 0),
                StyleId = "scrollDimensions1"
            };
            chipsDimensions1 = new SfChipGroup
            {
                Type = SfChipsType.Filter,
                ChipPadding = new Thickness(0, 0, 8, 8),
                DisplayMemberPath = "Description",
                StyleId = "chipsDimensions1"
            };
            chipsDimensions1.SetBinding(SfChipGroup.ItemsSourceProperty, new Binding { Path = "Dimensions1" });
            chipsDimensions1.SetDynamicResource(SfChipGroup.SelectedChipBackgroundColorProperty, "PrimaryVariant");
            chipsDimensions1.SetBinding(SfChipGroup.SelectedItemProperty, new Binding { Path = "Dimension1", Mode = BindingMode.TwoWay });
            chipsDimensions1.SelectionChanged += chipsDimensions1_SelectionChanged;
            scrollDimensions1.Content = chipsDimensions1;
            stackDimensions1.Children.Add(scrollDimensions1);
            stackDimensions.Children.Add(stackDimensions1);
            BoxView separatorLine = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Margin = new Thickness(0, 16, 0, 0)
            };
            separatorLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "Divider");
            stackDimensions.Children.Add(separatorLine);
            gridStockList.Children.Add(stackDimensions);
            // stocks
            Syncfusion.ListView.XForms.SfListView listViewStocks = new Syncfusion.ListView.XForms.SfListView
            {
                ItemsSourceChangeCachingStrategy = Syncfusion.ListView.XForms.ItemsSourceChangeCachingStrategy.ClearItems,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = stockTemplate,
                AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.DynamicHeight,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple
            };
            Grid.SetRow(listViewStocks, 2);
            Grid.SetColumnSpan(listViewStocks, 5);
            listViewStocks.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, new Binding { Path = "Dimensions2" });
            listViewStocks.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            listViewStocks.ItemTapped += SfListView_ItemTapped;
            gridStockList.Children.Add(listViewStocks);
            frontLayer.Content = gridStockList;
            FrontLayer = frontLayer;
        }

        private CheckStocksPage CheckStocksName;
        /// <summary>
        /// Bound to IsBackLayerRevealed, so the entries and scan button stay disabled while the
        /// front layer covers them.
        /// </summary>
        private Grid MainGrid;
        private Entry ecProductCode;
        private Entry ecProductBarcode;
        private SfButton bFAB;
        private Label lDimensions1HasImagesOrOnlyOne;
        private Syncfusion.SfCarousel.XForms.SfCarousel colorsCarousel;
        private ScrollView scrollDimensions1;
        private SfChipGroup chipsDimensions1;

        /// <summary>Another store with units to sell: its name and the units.</summary>
        private sealed class OtherStoreTemplateLoader
        {
            internal object[] parentValues;
            internal CheckStocksPage root;

            internal object LoadDataTemplate()
            {
                // The left padding of 32, against 16 for a stock row, indents each other store
                // under its row.
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(32, 4, 16, 4) };
                var store = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
                store.SetBinding(Label.TextProperty, new Binding("Description"));
                var tosell = new Label();
                tosell.SetBinding(Label.TextProperty, new Binding("stock.tosell"));
                row.Children.Add(store);
                row.Children.Add(tosell);
                return row;
            }
        }

        /// <summary>A value of the second dimension: the units to sell and on hand here, and, opened by a tap, the other stores.</summary>
        private sealed class StockTemplateLoader
        {
            internal object[] parentValues;
            internal CheckStocksPage root;

            internal object LoadDataTemplate()
            {
                // Each row is a stack of two parts: the summary line, then a hidden list of other
                // stores below it.
                var stack = new StackLayout { Spacing = 0 };
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(16, 8) };
                var size = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
                size.SetBinding(Label.TextProperty, new Binding("Code"));
                var tosell = new Label();
                // The resource string is the format applied to the bound number, so its text comes
                // from AppResources.
                tosell.SetBinding(Label.TextProperty, new Binding("stock.tosell", stringFormat: global::LantaVel.Forms.Resources.AppResources.ToSell_));
                var onhand = new Label();
                onhand.SetBinding(Label.TextProperty, new Binding("stock.stock", stringFormat: global::LantaVel.Forms.Resources.AppResources.OnHand_));
                var more = new Label { Text = "\uE5CF", Style = (Style)Application.Current.Resources["ICON"] };
                more.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasOtherStore"));
                row.Children.Add(size);
                row.Children.Add(tosell);
                row.Children.Add(onhand);
                row.Children.Add(more);
                var others = new StackLayout { Spacing = 0 };
                // The other stores appear only while ShowOther is true. Their list is built
                // through BindableLayout from OtherStore, each item using the page's template.
                others.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOther"));
                others.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("OtherStore"));
                BindableLayout.SetItemTemplate(others, (DataTemplate)root.Resources["otherStoreTemplate"]);
                stack.Children.Add(row);
                stack.Children.Add(others);
                return stack;
            }
        }

        /// <summary>A value of the first dimension shown by its image; a tap chooses it.</summary>
        private sealed class ColorImageTemplateLoader
        {
            internal object[] parentValues;
            internal CheckStocksPage root;

            internal object LoadDataTemplate()
            {
                var button = new SfButton { BackgroundColor = Color.Transparent };
                button.SetBinding(SfButton.ImageSourceProperty, new Binding("Image"));
                button.SetBinding(SfButton.TextProperty, new Binding("Description"));
                // Every generated button calls the page's handler, and the sender's BindingContext
                // is the dimension item it shows.
                button.Clicked += root.ColorImage_Clicked;
                return button;
            }
        }
    }
}
