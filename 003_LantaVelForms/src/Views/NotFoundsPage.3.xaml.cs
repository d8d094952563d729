/*
 * A Xamarin.Forms page that shows a searchable, refreshable list from a NotFoundsViewModel and
 * builds each list row in code. The view model is created lazily on the first read of mvm or vm
 * and is kept in the data field until dispose clears it. The page is its own binding context, so
 * bindings can reach mvm and ItemTemplate as page properties. List and search events hand their
 * work to the view model: refresh, a tapped item's id, the scroll orientation and the search text.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Plugin.SimpleAudioPlayer;
using FFImageLoading.Forms;
using Syvatec.Forms.Resources;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;

using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Services;

namespace LantaVel.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotFoundsPage : ContentPage, ICanCancelClosePage, IPageHasViewModel, IFABPage
	{
		public NotFoundsPage ()
		{
            	InitializeComponent ();
			
			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetTitleIcon(this, "");
			NavigationPage.SetTitleView(this, new StackLayout() { Children = { new Label { Text = Syvatec.Forms.Resources.AppResources.title_notfounds, FontAttributes = FontAttributes.Bold, FontSize = 21 } }, HorizontalOptions = LayoutOptions.Center });
			// The page, not the view model, is the binding context, so bindings must go through
			// mvm to reach view model data.
			this.BindingContext = this;
		}

		/// <summary>
		/// Clearing data means a later read of mvm or vm builds a new, empty view model instead of
		/// reusing the old one.
		/// </summary>
		public void dispose() {
			data = null;
			Content = null;
		}
        public ContentPage get_page() => this;

		public Xamarin.Forms.ContentPage PageTemplate { get; set; }

		public Syvatec.Forms.ViewModels.FABPageViewModel vvm { get; set; }
        /// <summary>
        /// Reading vm goes through mvm, so it also creates the view model when none exists yet.
        /// </summary>
        public IPageViewModel vm { get { return mvm; } }

        public NotFoundsViewModel mvm {
			get {
				if(data == null) {
					data = new NotFoundsViewModel();
				}
				return data;
			}
		}
        NotFoundsViewModel data;

        /// <summary>
        /// Each read builds a new DataTemplate, and the list calls LoadItemTemplate to create the
        /// views for each row.
        /// </summary>
        public DataTemplate ItemTemplate => new DataTemplate(LoadItemTemplate);

        object LoadItemTemplate()
        {
            // The row is 104 high, with 16 of padding above and below and a 1-high divider row,
            // which leaves 104 - 16 - 16 - 1 = 71 for content. The columns are 100 for the image,
            // a 20 gap, the text, a 64 corner column and a 16 right margin.
            var grid = new Grid
            {
                HeightRequest = 104,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = 16 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 64 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 16 });

            // The grey box and the icon below it fill the image cell only while the item's noimage
            // is true. The image is added after them, so it is drawn on top when both show.
            var noImageBox = new BoxView();
            Grid.SetRow(noImageBox, 1);
            Grid.SetColumn(noImageBox, 0);
            noImageBox.SetBinding(VisualElement.IsVisibleProperty, "noimage");
            noImageBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "OnSurface_Disabled");
            grid.Children.Add(noImageBox);

            object iconStyle;
            // The ICON style comes from page resources first, then from application resources. If
            // neither has it, iconStyle stays null and the label gets no style.
            if (!Resources.TryGetValue("ICON", out iconStyle))
            {
                Application.Current.Resources.TryGetValue("ICON", out iconStyle);
            }
            var noImageIcon = new Label
            {
                Text = "\uE3B3",
                Style = iconStyle as Style,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(noImageIcon, 1);
            Grid.SetColumn(noImageIcon, 0);
            noImageIcon.SetBinding(VisualElement.IsVisibleProperty, "noimage");
            noImageIcon.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
            grid.Children.Add(noImageIcon);

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(1)
            };
            image.SetBinding(CachedImage.SourceProperty, "image");
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            var texts = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetRow(texts, 1);
            Grid.SetColumn(texts, 2);
            // The text stack spans the text column and the 64-wide corner column, so long text can
            // run under the corner label.
            Grid.SetColumnSpan(texts, 2);

            var overline = new Label { FontSize = 10 };
            overline.SetBinding(Label.TextProperty, "overline");
            overline.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
            texts.Children.Add(overline);

            // AutoFit by width with a single line makes the title shrink to fit on one line
            // instead of wrapping.
            var title = new Forms9Patch.Label
            {
                FontSize = 16,
                AutoFit = Forms9Patch.AutoFit.Width,
                Lines = 1
            };
            title.SetBinding(Label.TextProperty, "title");
            title.SetDynamicResource(Label.TextColorProperty, "OnSurface_Active");
            texts.Children.Add(title);

            var subtitle = new Label { FontSize = 14 };
            subtitle.SetBinding(Label.TextProperty, "subtitle");
            subtitle.SetDynamicResource(Label.TextColorProperty, "OnSurface_Inactive");
            texts.Children.Add(subtitle);

            // The size line is the caption, a space and the bound size value, each a span of its
            // own so the value can use the active colour. The whole line is hidden unless
            // size_isvisible is true.
            var sizeLabel = new Label();
            sizeLabel.SetBinding(VisualElement.IsVisibleProperty, "size_isvisible");
            var sizeText = new FormattedString();
            var sizeCaption = new Span { Text = AppResources.Size, FontSize = 14 };
            sizeCaption.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
            sizeText.Spans.Add(sizeCaption);
            var sizeSpace = new Span { Text = " ", FontSize = 14 };
            sizeSpace.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
            sizeText.Spans.Add(sizeSpace);
            var sizeValue = new Span { FontSize = 14 };
            sizeValue.SetBinding(Span.TextProperty, "size");
            sizeValue.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");
            sizeText.Spans.Add(sizeValue);
            sizeLabel.FormattedText = sizeText;
            texts.Children.Add(sizeLabel);

            grid.Children.Add(texts);

            var corner = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, -8)
            };
            Grid.SetRow(corner, 1);
            Grid.SetColumn(corner, 3);
            grid.Children.Add(corner);

            var divider = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };
            // Row 3 spans columns 2 to 4, so the divider starts under the text and leaves the
            // image column and the gap without a line.
            Grid.SetRow(divider, 3);
            Grid.SetColumn(divider, 2);
            Grid.SetColumnSpan(divider, 3);
            divider.SetDynamicResource(BoxView.ColorProperty, "Divider");
            grid.Children.Add(divider);

            return grid;
        }

        void OnErrorRetryButton(object sender, System.EventArgs e)
        {
        }

        void OnListRefreshButton(object sender, System.EventArgs e)
        {
           mvm.Refresh();
        }

       
        /// <summary>
        /// The tapped position is used as an index into the view model, and the id of that item
        /// goes to HasSelectedItemChange. Nothing happens when no handler is set.
        /// </summary>
        void OnListItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (mvm.HasSelectedItemChange != null)
            {
                mvm.HasSelectedItemChange(this, mvm[e.ItemIndex].id);
            }
        }

		void OnListLastSelected(object sender, System.EventArgs e) {
		}

		void OnListScrolling(object sender, Syncfusion.ListView.XForms.ItemScrollingEventArgs e) {
			// The null-conditional call skips the step when the view model has no scrolling
			// command.
			mvm.ScrollingCommand?.Execute(e.Orientation);
		}

        void query_textchanged(object sender, TextChangedEventArgs e)
        {
            // While typing, only a box that becomes empty starts a search, so clearing the text
            // resets the results at once. Any other text waits for completion or the search
            // button.
            if (e.NewTextValue.Length == 0)
            {
                mvm.OnSearchQueryChanged(e.NewTextValue);
            }
        }

        void query_completed(object sender, EventArgs e)
        {
            // On completion, the current box text goes to PauseSearching and not to
            // OnSearchQueryChanged.
            mvm.PauseSearching(query.Text);
        }


        #region menu actions
        void query_clearbuttom(object sender, EventArgs eventArgs)
        {
            // The box is emptied and the view model is told of the empty query right away, without
            // waiting for a text-changed event.
            query.Text = "";
            mvm.OnSearchQueryChanged("");
        }
        #endregion

        void query_searchButtomPressed(object sender, EventArgs e)
        {
            // The search button sends the whole current text, whatever its length.
            mvm.OnSearchQueryChanged(query.Text);
        }
    }
}
