/*
 * Covers the page that Open brings up with 2 for PL006, where a tracking number is attached to a
 * document. Scanning a number saves it on the server, releases the list's lock and returns to the
 * root page. Entering a document number shows the server's error, or nothing at all when it is
 * empty.
 */
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Forms.Models;
using LantaVel.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class SaveTrackingTests
    {
        readonly AppFixture app;
        public SaveTrackingTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task TheDocumentShowsItsProductsAndTheScannedTrackingNumberIsSaved()
        {
            await app.SignIn();
            var page = Assert.IsType<PickingListPageSaveTracking>(await app.Open("PL006", 2));
            var products = AppFixture.Find<ListView>(page, "Products");
            await app.Until(() => products.ItemsSource != null);
            // The page's Products list holds the document's lines, here only P3.
            Assert.Equal(new[] { "P3" }, products.ItemsSource.Cast<jsonPickinglistdetail>().Select(p => p.productcode));

            app.ClearAlert();
            // The read goes through BarcodeReaderService the way a scanner would deliver it.
            await app.Run(() => Syvatec.Forms.BarcodeReaderService.Read("1Z999AA10123456784"));
            await app.Until(() => app.LastAlert != null && Shell.Current.Navigation.NavigationStack.Count == 1);
            Assert.Equal("Tracking number 1Z999AA10123456784 saved", app.LastAlert);
            var list = app.Server.Data["pickinglists"].Single(p => (string)p["pickinglist"] == "PL006");
            Assert.Equal("1Z999AA10123456784", (string)list["tracking_number"]);
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, list["locked_by"].Type);
        }

        [Fact]
        public async Task AnUnknownDocumentShowsTheServersMessageAndAnEmptyOneIsIgnored()
        {
            await app.SignIn();
            var page = Assert.IsType<PickingListPageSaveTracking>(await app.Open("PL006", 2));
            var document = AppFixture.Find<Entry>(page, "DocumentNumber");
            await app.Until(() => AppFixture.Find<StackLayout>(page, "Tracking").IsVisible);
            app.ClearAlert();
            await app.Run(() => { document.Text = ""; document.SendCompleted(); });
            // An empty number sends nothing, so the test can only wait a fixed 200 ms and check
            // that no alert appeared.
            await Task.Delay(200);
            Assert.Null(app.LastAlert);
            await app.Run(() => { document.Text = "NOPE"; document.SendCompleted(); });
            await app.Until(() => app.LastAlert != null);
            Assert.Equal("Document NOPE not found", app.LastAlert);
            // After an unknown document the Tracking section is hidden.
            Assert.False(AppFixture.Find<StackLayout>(page, "Tracking").IsVisible);
            await app.Back();
        }
    }
}
