/*
 * Drives the picking screen end to end through the shared AppFixture. Each test signs in, opens a
 * picking list from the fixture's server data, scans codes or runs commands on the
 * PickingListViewModel, and checks the view model, the page or the server's JSON. Every touch of
 * the view model goes through app.Run. Every test ends in Leave, which resets line states and
 * navigates back so the next test finds the list as the server holds it. Tests that let the app
 * rewrite the server's list snapshot it first and put it back with Restore.
 */
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;
using LantaVel.Forms.Views;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace LantaVel.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so these tests and the other classes in
    /// "app" share one app and server without overlapping.
    /// </summary>
    [Collection("app")]
    public class PickingTests
    {
        /// <summary>
        /// Product barcodes as the tests use them: T_SHIRT fills line P1, JEANS the line whose
        /// product is named Jeans in messages, BAG the auxiliary BAG line, and SNEAKERS a line of
        /// PL002.
        /// </summary>
        const string T_SHIRT = "8001230000015", JEANS = "8001230000022", SNEAKERS = "8001230000039", BAG = "8001230000060";
        readonly AppFixture app;
        public PickingTests(AppFixture app) => this.app = app;

        async Task<PickingListViewModel> Pick(string pickinglist)
        {
            await app.SignIn();
            // Passing 0 to Open must bring up a PickingListPage; any other page type fails the
            // test here.
            var page = Assert.IsType<PickingListPage>(await app.Open(pickinglist, 0));
            return page.ViewModel;
        }

        Task<bool> Scan(PickingListViewModel vm, string code) => app.Run(() => vm.IsCorrectBarcode(code));

        /// <summary>
        /// Single throws when no line, or more than one line, has the code, so an unexpected list
        /// fails at once.
        /// </summary>
        static jsonPickinglistdetail Line(PickingListViewModel vm, string code) => vm.Root.products.Single(p => p.productcode == code);

        /// <summary>Leaves the list untouched for the next test: lines reset, back (discarding), server data restored.</summary>
        async Task Leave(PickingListViewModel vm, string pickinglist, JToken saved = null)
        {
            app.Answer = null;
            // close_status goes back to 0 on every line, which undoes lines closed as not found
            // during the test.
            await app.Run(() => { foreach (var l in vm.Root.products) l.close_status = 0; });
            await app.Back();
            if (saved != null)
                await Restore(pickinglist, saved);
        }

        /// <summary>The server's list put back as it was saved, and the lists loaded again.</summary>
        async Task Restore(string pickinglist, JToken saved)
        {
            var lists = (JArray)app.Server.Data["pickinglists"];
            // The saved token replaces the entry at the same index, keeping the order of the
            // server's array; Single throws if the list number is missing or repeated.
            lists[lists.IndexOf(lists.Single(p => (string)p["pickinglist"] == pickinglist))] = saved;
            // The app reloads its lists so its copy matches the restored server data.
            await app.Run(() => Forms.Services.SyvatecService.GetPickingLists());
        }

        [Fact]
        public async Task ScanningCountsKnownBarcodesAndRefusesTheRest()
        {
            var vm = await Pick("PL001");
            try
            {
                Assert.False(await Scan(vm, BAG));
                Assert.Equal("You must pick at least one product first.", vm.ErrorMessage);
                Assert.True(await Scan(vm, T_SHIRT));
                Assert.Equal(1, Line(vm, "P1").quantityallocated);
                Assert.True(await Scan(vm, BAG));
                Assert.True(Line(vm, "BAG").isauxproduct);
                Assert.True(await Scan(vm, BAG));
                Assert.Equal(2, Line(vm, "BAG").quantityallocated);
                Assert.True(await Scan(vm, JEANS));
                // After one Jeans the line's required amount is reached, so a second scan is
                // refused with this message.
                Assert.False(await Scan(vm, JEANS));
                Assert.Equal("Required amount of Jeans exceeded.", vm.ErrorMessage);
                Assert.False(await Scan(vm, "0000000000000"));
                Assert.Equal("Barcode 0000000000000 not found.", vm.ErrorMessage);
                // Only the four accepted scans are kept, newest first: scanned as T_SHIRT, BAG,
                // BAG, JEANS, they read JEANS, BAG, BAG, T_SHIRT, and the three refused codes
                // leave no entry.
                Assert.Equal(new[] { JEANS, BAG, BAG, T_SHIRT }, vm.BarcodeSequence);
            }
            finally
            {
                await Leave(vm, "PL001");
            }
        }

        [Fact]
        public async Task TappingALineShowsItsExtraInfoInTheDetailPopup()
        {
            var vm = await Pick("PL001");
            try
            {
                var page = await app.Run(async () => Shell.Current.Navigation.NavigationStack.Last());
                // Tapping the P2 item of the SfListView named ListView opens a DetailPopup, which
                // the next line waits for.
                await app.Run(() => AppFixture.Find<Syncfusion.ListView.XForms.SfListView>(page, "ListView").Tap(Line(vm, "P2")));
                await app.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is DetailPopup);
                var rows = await app.Run(async () =>
                {
                    var list = AppFixture.Find<ListView>(PopupNavigation.Instance.PopupStack.Last(), "ExtraInfo");
                    return list.ItemsSource.Cast<object>().Select(item =>
                    {
                        // Each ExtraInfo item is rendered through the list's own ItemTemplate into
                        // a fresh cell, so the text checked is what a row would show.
                        var cell = (ViewCell)list.ItemTemplate.CreateContent();
                        cell.BindingContext = item;
                        return ((Label)cell.View).FormattedText.ToString();
                    }).ToList();
                });
                Assert.Equal(new[] { "Shelf B1" }, rows);
            }
            finally
            {
                // The popup is closed first, because Leave navigates back from the page under it.
                await app.Run(() => PopupNavigation.Instance.PopAsync());
                await Leave(vm, "PL001");
            }
        }

        [Fact]
        public async Task AGiftCardIsCountedOnceOnItsLine()
        {
            var vm = await Pick("PL002");
            try
            {
                Assert.True(await Scan(vm, "GC0001"));
                Assert.Equal(new[] { "GC0001" }, Line(vm, "GIFT").giftcardcodes);
                // The same gift card code is refused a second time, and a different code is
                // refused because the GIFT line takes a single card.
                Assert.False(await Scan(vm, "GC0001"));
                Assert.Equal("Gift card GC0001 already read.", vm.ErrorMessage);
                Assert.False(await Scan(vm, "GC0002"));
                Assert.Equal("Required amount of Gift card 50 exceeded.", vm.ErrorMessage);

                // ResetQta acts on vm.Current, so the GIFT line is made current first; afterwards
                // the total is 0 and GC0001 is accepted again, which shows that its recorded code
                // was cleared.
                await app.Run(() => { vm.Current = Line(vm, "GIFT"); vm.ResetQta(); });
                Assert.Equal("Total: 0 items", vm.TotalQuantity);
                Assert.True(await Scan(vm, "GC0001"));
            }
            finally
            {
                await Leave(vm, "PL002");
            }
        }

        [Fact]
        public async Task TheListClosesOnlyWhenEveryLineIsPickedOrClosedAsNotFound()
        {
            var vm = await Pick("PL001");
            try
            {
                var close = vm.ClosePickingCommand;
                Assert.False(close.CanExecute(null));
                await Scan(vm, T_SHIRT);
                await Scan(vm, JEANS);
                // One T_SHIRT leaves line P1 short (the closing test below saves two), so closing
                // stays disabled until P1 is closed as not found.
                Assert.False(close.CanExecute(null));
                await app.Run(() => vm.NotFoundCommand.Execute(Line(vm, "P1")));
                Assert.Equal(1, Line(vm, "P1").close_status);
                Assert.True(close.CanExecute(null));
            }
            finally
            {
                await Leave(vm, "PL001");
            }
        }

        [Fact]
        public async Task AReopenedLineThatIsNotFullyPickedDisablesClosingAgain()
        {
            var vm = await Pick("PL001");
            var button = await app.Run(async () => AppFixture.All<Button>(Shell.Current.CurrentPage).Single(b => b.Command == vm.ClosePickingCommand));
            try
            {
                await Scan(vm, JEANS);
                await app.Run(() => vm.NotFoundCommand.Execute(Line(vm, "P1")));
                await app.Until(() => button.IsEnabled);
                // With app.Accept set, the T_SHIRT scan into the closed P1 line goes through and
                // reopens it with only one unit, so the button turns off again.
                app.Accept = true;
                Assert.True(await Scan(vm, T_SHIRT));
                await app.Until(() => !button.IsEnabled);
            }
            finally
            {
                app.Accept = false;
                await Leave(vm, "PL001");
            }
        }

        [Fact]
        public async Task AListWhoseFirstProductHasNoPriceOpens()
        {
            var product = app.Server.Data["products"].Single(p => (string)p["productcode"] == "P1");
            var price = product["price"];
            // P1's price is removed from the server's product data; the test passes if opening and
            // leaving PL001 throws nothing, and the price is put back in finally.
            product["price"] = null;
            try
            {
                await Leave(await Pick("PL001"), "PL001");
            }
            finally
            {
                product["price"] = price;
            }
        }

        [Fact]
        public async Task ClosingSavesThePickedQuantitiesAndTheParcelsOnTheServer()
        {
            var saved = app.Server.Data["pickinglists"].Single(p => (string)p["pickinglist"] == "PL001").DeepClone();
            var vm = await Pick("PL001");
            await Scan(vm, T_SHIRT);
            await Scan(vm, T_SHIRT);
            await Scan(vm, JEANS);
            await app.Run(() => vm.ClosePickingCommand.Execute(null));
            await app.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ParcelsPopup);
            await app.Run(() =>
            {
                var popup = PopupNavigation.Instance.PopupStack.Last();
                var add = AppFixture.Find<Frame>(popup, "AddQuantity");
                // One tap on the last tap recognizer of AddQuantity raises the parcel count, then
                // NEXT confirms; the server below ends with 2 parcels.
                add.GestureRecognizers.OfType<TapGestureRecognizer>().Last().SendTapped(add);
                ((IButtonController)AppFixture.All<Button>(popup).Single(b => b.Text == "NEXT")).SendClicked();
            });
            var list = app.Server.Data["pickinglists"].Single(p => (string)p["pickinglist"] == "PL001");
            try
            {
                // Closing is done when the server marks the list with status 2 and navigation is
                // back at the root page. T_SHIRT twice and JEANS once are saved as 2 and 1, the
                // lock is released, and the list leaves the app's items.
                await app.Until(() => (int)list["status"] == 2 && Shell.Current.Navigation.NavigationStack.Count == 1);
                Assert.Equal(2, (int)list["parcelsnumber"]);
                Assert.Equal(new[] { 2, 1 }, list["lines"].Select(l => (int)l["quantityallocated"]));
                Assert.Equal(JTokenType.Null, list["locked_by"].Type);
                Assert.DoesNotContain(Forms.LantaVel.PickingListItems, i => i.pickinglist == "PL001");
            }
            finally
            {
                await Restore((string)list["pickinglist"], saved);
            }
        }

        [Fact]
        public async Task ClosingAListThatIsNotAHomeDeliverySendsOneParcel()
        {
            var saved = app.Server.Data["pickinglists"].Single(p => (string)p["pickinglist"] == "PL002").DeepClone();
            var vm = await Pick("PL002");
            // PL002 closes with SNEAKERS picked and GIFT closed as not found. No ParcelsPopup is
            // handled, and the server gets status 4 with one parcel.
            await Scan(vm, SNEAKERS);
            await app.Run(() => vm.NotFoundCommand.Execute(Line(vm, "GIFT")));
            await app.Run(() => vm.ClosePickingCommand.Execute(null));
            var list = app.Server.Data["pickinglists"].Single(p => (string)p["pickinglist"] == "PL002");
            try
            {
                await app.Until(() => (int)list["status"] == 4 && Shell.Current.Navigation.NavigationStack.Count == 1);
                Assert.Equal(1, (int)list["parcelsnumber"]);
            }
            finally
            {
                await Restore((string)list["pickinglist"], saved);
            }
        }
    }
}
