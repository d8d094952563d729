/*
 * Shows a picking list read-only. The constructor builds one cell template and installs it as both
 * the header and drop-down header of ComboBox_Extrainfo. Each row shows the bound "label" in the
 * inactive colour, then a space, then the bound "value" in the active colour. Back passes the view
 * model's picking list to UnLock before normal back handling. StartUpdating hides the content at
 * once, and EndUpdating fades it back in.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LantaVel.Forms.ViewModels;
using Forms9Patch;
using Syvatec.Forms;
using Syvatec.Forms.ViewModels;
using Syncfusion.XForms.Backdrop;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Syncfusion.ListView.XForms;

namespace LantaVel.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickingListPageReadOnly : ContentPage, IPageHasViewModel
    {
        public PickingListPageReadOnly()
        {
            
            InitializeComponent();
            var mytemplate = new DataTemplate(() =>
            {
                // The fixed 22-unit row, one line and tail truncation keep long pairs on a single
                // line that ends in an ellipsis.
                var viewcell = new ViewCell { Height = 22 };
                var label1 = new Xamarin.Forms.Label { VerticalTextAlignment = TextAlignment.End, MaxLines = 1, LineBreakMode = LineBreakMode.TailTruncation };
                var inncompleteTotext = new Span
                {
                    Text = " ",
                    FontSize = 14
                };
                inncompleteTotext.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");



                var formatedstring = new FormattedString();

                var label = new Span
                {
                    FontSize = 14
                };
                label.SetDynamicResource(Span.TextColorProperty, "OnSurface_Inactive");
                label.SetBinding(Span.TextProperty, "label");
                formatedstring.Spans.Add(label);
                var extratext = new Span
                {
                    FontSize = 14
                };
                extratext.SetDynamicResource(Span.TextColorProperty, "OnSurface_Active");
                extratext.SetBinding(Span.TextProperty, "value");
               
             

                // Span order gives, for example, label "Lot" and value "42" as "Lot 42".
                formatedstring.Spans.Add(inncompleteTotext);
                formatedstring.Spans.Add(extratext);
                label1.FormattedText = formatedstring;
                viewcell.View = label1;

                return viewcell;
            });

            ComboBox_Extrainfo.DropDownHeaderTemplate = mytemplate;
            ComboBox_Extrainfo.HeaderTemplate = mytemplate;
        }

        /// <summary>Back leaves the list to the other devices.</summary>
        protected override bool OnBackButtonPressed()
        {
            // If the binding context is not a PickingListViewModel, ?. yields null and UnLock
            // receives null.
            Services.SyvatecService.UnLock((BindingContext as PickingListViewModel)?.Root.pickinglist);
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Re-enables the page; the work runs synchronously despite async.
        /// </summary>
        public async System.Threading.Tasks.Task OnAppeared() => IsEnabled = true;

        public void StartUpdating() => Content.Opacity = 0;

        public async void EndUpdating()
        {
            // Fades over 200 ms from the 0 opacity set by StartUpdating to 1. It is async void, so
            // callers cannot await it.
            await Content.FadeTo(1, 200, Easing.Linear);
           

        }
    }
}
