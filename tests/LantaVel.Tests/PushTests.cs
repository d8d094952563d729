/*
 * Exercises the app's push handling: picking-list updates delivered through the registration
 * returned by Sync_PickingList, and help calls relayed between devices of one store. The first
 * test edits the server's backing file, reloads the server, then engages a partial and then a full
 * update, checking the app's list items and toasts. The second plays a second device by polling
 * another registration, and also checks the error returned when the host cannot be reached.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Syvatec.Forms.Services.WebSocket.Objects;
using Xamarin.Forms;
using Xunit;
using Service = LantaVel.Forms.Services.SyvatecService;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class PushTests
    {
        readonly AppFixture app;
        public PushTests(AppFixture app) => this.app = app;

        static jsonWsPickingListUpdate Update(bool all) => new jsonWsPickingListUpdate { pickinglistupdate = new jsonWsPickingListUpdate.Update { update_all = all } };

        [Fact]
        public async Task APartialUpdateReplacesTheChangedListsAndAFullOneRebuildsThem()
        {
            await app.SignIn();
            var registration = await app.Run(() => Service.Sync_PickingList());
            // The server's data lives in store.json under LANTAVEL_DATA; writing that file and
            // calling Reload is how the test changes what the server returns.
            var file = Path.Combine(System.Environment.GetEnvironmentVariable("LANTAVEL_DATA"), "store.json");
            var before = (JObject)app.Server.Data.DeepClone();
            try
            {
                var edited = (JObject)before.DeepClone();
                // PL011 is a copy of PL002 under new numbers, so the partial update adds one list
                // and takes the count from 7 to 8.
                var added = (JObject)edited["pickinglists"].Single(p => (string)p["pickinglist"] == "PL002").DeepClone();
                added["pickinglist"] = "PL011";
                added["plcode"] = "P01011";
                ((JArray)edited["pickinglists"]).Add(added);
                edited["pickinglists"].Single(p => (string)p["pickinglist"] == "PL003")["heading"] = "Next week";
                // Toasts from earlier are cleared so the wait below only matches one raised by
                // this update.
                Android.Widget.Toast.Shown.Clear();
                File.WriteAllText(file, edited.ToString());
                app.Server.Reload();
                await app.Run(() => registration.Engage(Update(false)));
                await app.Until(() => Forms.LantaVel.PickingListItems.Any(i => i.pickinglist == "PL011"));
                Assert.Equal(8, Forms.LantaVel.PickingListItems.Count);
                Assert.Equal("Next week", Forms.LantaVel.PickingListItems.Single(i => i.pickinglist == "PL003").heading);
                await app.Until(() => Android.Widget.Toast.Shown.Contains("There is a new picking list to manage"));

                File.WriteAllText(file, before.ToString());
                app.Server.Reload();
                // A full update (update_all true) after restoring the file drops PL011 and brings
                // PL003's heading back, returning to 7 lists.
                await app.Run(() => registration.Engage(Update(true)));
                await app.Until(() => !Forms.LantaVel.PickingListItems.Any(i => i.pickinglist == "PL011"));
                Assert.Equal("This week", Forms.LantaVel.PickingListItems.Single(i => i.pickinglist == "PL003").heading);
                Assert.Equal(7, Forms.LantaVel.PickingListItems.Count);
            }
            finally
            {
                // The file is rewritten and reloaded even after a failure, so other tests see the
                // original data.
                File.WriteAllText(file, before.ToString());
                app.Server.Reload();
            }
        }

        [Fact]
        public async Task AHelpCallReachesTheStoresOtherDevicesAndLeavesWhenTaken()
        {
            await app.SignIn();
            var error = await app.Run(() => Service.CallMe("Aisle 4"));
            Assert.Equal(string.Empty, error);
            var other = await app.Run(() => Service.RA_App_CallMe());
            // Setting deviceid to device-2 makes polling this registration stand for a second
            // device of the store.
            other.Attributes["deviceid"] = new[] { "device-2" };
            await Syvatec.Forms.Services.WebSocket.WebSocketService.Poll(other);
            await app.Until(() => Forms.LantaVel.CallMe_Request.ViewModel.ItemsSource.Any(c => c.callme.reference == "Aisle 4"));
            var call = Forms.LantaVel.CallMe_Request.ViewModel.ItemsSource.Single(c => c.callme.reference == "Aisle 4");
            Assert.Same(Forms.LantaVel.CallMe_Request, await app.Run(async () => Shell.Current.Navigation.NavigationStack.Last()));

            // The first ManageCallMe takes the call and returns an empty string; after the next
            // poll the call is gone from the list, and taking it again reports who has it.
            Assert.Equal(string.Empty, await app.Run(() => Service.ManageCallMe(call.envelope.messageid)));
            await Syvatec.Forms.Services.WebSocket.WebSocketService.Poll(other);
            await app.Until(() => !Forms.LantaVel.CallMe_Request.ViewModel.ItemsSource.Any());
            Assert.StartsWith("The call was taken by", await app.Run(() => Service.ManageCallMe(call.envelope.messageid)));
            await app.Back();

            var host = Xamarin.Essentials.Preferences.Get("SyvatecHost", null);
            // Port 1 on the loopback address refuses connections, so CallMe returns an error
            // containing "refused"; the host preference is restored in finally.
            Xamarin.Essentials.Preferences.Set("SyvatecHost", "127.0.0.1:1");
            try { Assert.Contains("refused", await app.Run(() => Service.CallMe("Aisle 5"))); }
            finally { Xamarin.Essentials.Preferences.Set("SyvatecHost", host); }
        }
    }
}
