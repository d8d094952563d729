/*
 * Lets the user pick the RA setup by name from those the server offers. The names are loaded each
 * time the page appears. Choosing a different name stores it, reloads the setup, and on success
 * applies it to the picking-lists page.
 */
using System.Linq;
using Xamarin.Forms;

namespace LantaVel.Forms.Views
{
    /// <summary>Chooses the RA setup that this device runs with among the server's setups.</summary>
    public class SettingsPage : ContentPage
    {
        readonly Picker setups = new Picker { StyleId = "RASetup", Title = Forms.Resources.AppResources.RASetup };

        public SettingsPage()
        {
            Title = Forms.Resources.AppResources.Settings;
            setups.SelectedIndexChanged += async (s, e) =>
            {
                // Setting SelectedItem in OnAppearing also fires this handler. The comparison with
                // the stored name keeps that from reloading the same setup.
                if (setups.SelectedItem is string name && name != LantaVel.RASetup)
                {
                    LantaVel.RASetup = name;
                    // The setup is applied to the picking-lists page only when GetSetup reports
                    // success, and only if that page has been created.
                    if (await Services.SyvatecService.GetSetup())
                        LantaVel.PickingListsPage?.EngageSetup();
                }
            };
            Content = new StackLayout { Padding = 16, Children = { setups } };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                var records = await Services.SyvatecService.GetRA_AppSetup(Syvatec.Forms.Services.SyvatecService.Connection);
                // Each record's "name" becomes an entry in the picker. Setting the saved name
                // afterwards selects it when it is in that list.
                setups.ItemsSource = records.Select(r => (string)r["name"]).ToList();
                setups.SelectedItem = LantaVel.RASetup;
            }
            catch (System.Exception e)
            {
                // Any failure to load the setups is only shown as an alert, and the picker keeps
                // its previous items.
                await Syvatec.Forms.Syvatec.DisplayAlert(e.Message);
            }
        }
    }
}
