/*
 * Shows a splash of the app's name in large type, centred over a spinning activity indicator, on
 * the theme's PrimaryVariant colour.
 */
using Xamarin.Forms;

namespace LantaVel.Views
{
    /// <summary>The splash shown while the app starts.</summary>
    public class LoadPage : ContentPage
    {
        public LoadPage()
        {
            // A dynamic resource, unlike a one-time read, changes the background again if the
            // theme swaps that resource later.
            SetDynamicResource(BackgroundColorProperty, "PrimaryVariant");
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = Xamarin.Essentials.AppInfo.Name, FontSize = 32, HorizontalOptions = LayoutOptions.Center },
                    new ActivityIndicator { IsRunning = true },
                },
            };
        }
    }
}
