/*
 * Checks the not-found records page: its list of active records, adding and then removing a record
 * by scanning a product, the message for an unknown barcode, and a scan after going back. Page
 * signs in, navigates to the page and waits until its ItemsSource is set, so the list has loaded
 * before a test reads it.
 */
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Forms.ViewModels;
using LantaVel.Forms.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class NotFoundsTests
    {
        /// <summary>
        /// The tests show that this barcode resolves to product P1.
        /// </summary>
        const string T_SHIRT = "8001230000015";
        readonly AppFixture app;
        public NotFoundsTests(AppFixture app) => this.app = app;

        async Task<NotFoundsViewModel> Page()
        {
            await app.SignIn();
            await app.Run(() => Shell.Current.GoToAsync("//main/notfounds"));
            await app.Until(() => Shell.Current.CurrentPage is NotFoundsPage page && page.ViewModel.ItemsSource != null);
            return await app.Run(async () => ((NotFoundsPage)Shell.Current.CurrentPage).ViewModel);
        }

        [Fact]
        public async Task TheListHoldsTheActiveRecordsNewestFirst()
        {
            var vm = await Page();
            await app.Run(() => vm.Refresh());
            // Newest first puts P4 before P2, and P3 is left out because the list holds only
            // active records.
            Assert.Equal(new[] { "P4", "P2" }, vm.ItemsSource.Select(i => i.productcode).Take(2));
            Assert.All(vm.ItemsSource, i => Assert.True(i.active));
            Assert.DoesNotContain(vm.ItemsSource, i => i.productcode == "P3");
        }

        [Fact]
        public async Task AScannedProductIsAddedThenRemoved()
        {
            var vm = await Page();
            // P1 has no active record yet, so the scan offers ADD and opens the detail popup; Save
            // puts P1 at the top and writes an active record for store S001.
            Assert.True(await app.Run(() => vm.IsCorrectBarcode(T_SHIRT)));
            Assert.Equal("ADD", vm.ActionText);
            await app.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is NotFoundsDetailPopup);
            Assert.True(await app.Run(() => vm.Save()));
            Assert.Equal("P1", vm.ItemsSource.First().productcode);
            await app.Until(() => !PopupNavigation.Instance.PopupStack.Any());
            var record = app.Server.Data["notfound"].Single(r => (string)r["product_code"] == "P1");
            Assert.Equal("Yes", (string)record["active"]);
            Assert.Equal("S001", (string)record["store_code"]);

            // The same scan now finds the active record and offers REMOVE.
            Assert.True(await app.Run(() => vm.IsCorrectBarcode(T_SHIRT)));
            Assert.Equal("REMOVE", vm.ActionText);
            Assert.True(await app.Run(() => vm.Save()));
            // The record fetched before the second save is read again, so the server's change to
            // inactive and the recovery time shows on the same token.
            Assert.Equal("No", (string)record["active"]);
            Assert.NotNull(record["datetimerecovered"]);
            Assert.DoesNotContain(vm.ItemsSource, i => i.productcode == "P1");
        }

        [Fact]
        public async Task AnUnknownBarcodeShowsTheServersMessage()
        {
            var vm = await Page();
            app.ClearAlert();
            Assert.False(await app.Run(() => vm.IsCorrectBarcode("999")));
            await app.Until(() => app.LastAlert != null);
            Assert.Equal("Barcode 999 not found", app.LastAlert);
        }

        [Fact]
        public async Task AScanReachesThePageShownAgainAfterBack()
        {
            await Page();
            // Going back to the home page and opening the page again checks that the scanner
            // reaches the page shown again; the server's not-found alert proves the scan arrived.
            await app.Back();
            await app.Until(() => Shell.Current.CurrentPage is HomePage);
            await Page();
            app.ClearAlert();
            await app.Run(() => Syvatec.Forms.BarcodeReaderService.Read("999"));
            await app.Until(() => app.LastAlert == "Barcode 999 not found");
        }
    }
}
