/*
 * Builds a red, fill-sized tappable area holding a white icon label as a data template, and
 * resolves named styles from the page's resources before the application's. Each template instance
 * creates its own tap recognizer wired to TapGestureRecognizer_Tapped.
 */
using Forms9Patch;
using Newtonsoft.Json;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPullToRefresh.XForms;
using System.Threading.Tasks;
using Syvatec.Forms.Resources;
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LantaVel.Forms.Views
{
    public partial class NotFoundsPage : ContentPage, ICanCancelClosePage, IPageHasViewModel, IFABPage
    {
        /// <summary>Dodanie FAB przycisku skanowanie na ConectentPage.</summary>
        public Task<bool> ShowFAB() => Task.Run(() => false);

        private DataTemplate CreateDeleteTemplate() => new DataTemplate(() =>
        {
            var tap = new TapGestureRecognizer();
            // The recognizer goes on the layout because the label is input-transparent, so taps
            // pass through it to the layout.
            tap.Tapped += TapGestureRecognizer_Tapped;

            var label = new Xamarin.Forms.Label
            {
                Text = "\uE872",
                Style = FindStyle("ICON"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            // A proportional size of 1 by 1 at 0,0 stretches the label over the whole layout.
            Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(label, new Xamarin.Forms.Rectangle(0d, 0d, 1d, 1d));
            Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.SizeProportional);

            var layout = new Xamarin.Forms.AbsoluteLayout
            {
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            layout.GestureRecognizers.Add(tap);
            layout.Children.Add(label);
            return layout;
        });

        private Style FindStyle(string key)
        {
            // Page resources take precedence, and a non-Style value under the key returns null
            // without checking the application.
            if (Resources.TryGetValue(key, out var value))
                return value as Style;
            var app = Xamarin.Forms.Application.Current;
            if (app != null && app.Resources.TryGetValue(key, out value))
                return value as Style;
            // When neither dictionary has the key, the label gets no style.
            return null;
        }
    }
}
