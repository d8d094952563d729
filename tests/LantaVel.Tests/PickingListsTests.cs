/*
 * Checks the picking lists page: how each tab groups and orders its lists, the captions for filter
 * and search, searches started on the home page, alert notifications, which page opens each list
 * with its server lock, and the refusal when another device holds the lock. Show picks a tab
 * through app.Select, sets Filter and Search, refreshes and returns Groups. Tests end with
 * Show(0), which puts the shared view model back on the first tab with no filter or search for the
 * next test.
 */
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Forms.Models;
using LantaVel.Forms.ViewModels;
using LantaVel.Forms.Views;
using Newtonsoft.Json.Linq;
using Syvatec.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class PickingListsTests
    {
        readonly AppFixture app;
        public PickingListsTests(AppFixture app) => this.app = app;

        static PickingListsViewModel ViewModel => Forms.LantaVel.PickingListsPage.ViewModel;

        async Task<string[][]> Show(int tab, string filter = "", string search = "")
        {
            await app.Select(ViewModel, tab);
            return await app.Run(async () =>
            {
                ViewModel.Filter = filter;
                ViewModel.Search = search;
                ViewModel.Refresh();
                return Groups();
            });
        }

        /// <summary>
        /// Each group becomes its key followed by its list ids; for example {"Urgent", "PL001"} is
        /// the group Urgent holding PL001, and a group with no lists shows only its caption.
        /// </summary>
        static string[][] Groups() => ViewModel.ItemsSource.Select(g => new[] { g.Key }.Concat(g.Select(i => i.pickinglist)).ToArray()).ToArray();

        [Fact]
        public async Task EachTabGroupsAndOrdersItsLists()
        {
            await app.SignIn();
            Assert.Equal(new[] { new[] { "Urgent", "PL001" }, new[] { "Today", "PL002" }, new[] { "This week", "PL003" } }, await Show(0));
            Assert.Equal(new[] { new[] { "B", "PL005" }, new[] { "R", "PL004" } }, await Show(1));
            Assert.Equal(new[] { new[] { "HOME", "PL006" }, new[] { "HUB", "PL010" } }, await Show(2));
            // After the tabs are shown, the badge of the second tab reads "3".
            Assert.Equal("3", ShellBadge.Badges[1]);
            await Show(0);
        }

        [Fact]
        public async Task AListWithoutCustomerIsGroupedFirstInTheWaitingTab()
        {
            await app.SignIn();
            var item = Forms.LantaVel.PickingListItems.Single(i => i.pickinglist == "PL004");
            var customer = item.customer;
            // A null customer gives the empty key "", which is ordered before "B"; the finally
            // block puts the customer back.
            item.customer = null;
            try { Assert.Equal(new[] { new[] { "", "PL004" }, new[] { "B", "PL005" } }, await Show(1)); }
            finally { item.customer = customer; }
            await Show(0);
        }

        [Fact]
        public async Task FilterAndSearchNarrowTheTabAndShowTheirCaptionWhenNothingMatches()
        {
            await app.SignIn();
            // A filter caption shows the filter in upper case. A search caption keeps the query in
            // lower case inside quotes and adds " in STORE" when filtered. A search with no match
            // leaves one empty group with only its caption and sets IsEmptyList.
            Assert.Equal(new[] { new[] { "Filter by HUB", "PL003" } }, await Show(0, filter: "hub"));
            Assert.Equal(new[] { new[] { "Filter by READY", "PL004" } }, await Show(1, filter: "ready"));
            Assert.Equal(new[] { new[] { "Search for \"roma\"", "PL003" } }, await Show(0, search: "roma"));
            Assert.Equal(new[] { new[] { "Search for \"neri\" in STORE", "PL002" } }, await Show(0, filter: "STORE", search: "neri"));
            Assert.Equal(new[] { new[] { "Search for \"nobody\"" } }, await Show(0, search: "nobody"));
            Assert.True(ViewModel.IsEmptyList);
            await Show(0);
        }

        [Fact]
        public async Task EmptyingTheSearchBoxAfterAHomeSearchShowsAllListsAgain()
        {
            await app.SignIn();
            await Show(2);
            var page = Forms.LantaVel.PickingListsPage;
            var box = Shell.GetSearchHandler(page);
            // SetSearch fills the box with "P01002" and shows the search, and the caption
            // lower-cases it to "p01002". Emptying the box brings back the groups of the tab and
            // hides the search again.
            await app.Run(() => page.SetSearch("P01002"));
            await app.Until(() => box.Query == "P01002" && !ViewModel.SearchIsHidden);
            Assert.Equal(new[] { new[] { "Search for \"p01002\"" } }, await app.Run(async () => Groups()));
            await app.Run(() => box.Query = "");
            Assert.Equal(new[] { new[] { "HOME", "PL006" }, new[] { "HUB", "PL010" } }, await app.Run(async () => Groups()));
            Assert.True(ViewModel.SearchIsHidden);
        }

        [Fact]
        public async Task ABarcodeScannedOnTheHomePageSearchesThePickingLists()
        {
            await app.SignIn();
            await app.Run(() => Shell.Current.GoToAsync("//main/home"));
            await app.Until(() => Shell.Current.CurrentPage is HomePage);
            var box = Shell.GetSearchHandler(Forms.LantaVel.PickingListsPage);
            // A scan on the home page moves to the picking lists with the code in the search box;
            // the box is emptied afterwards so other tests see every list.
            await app.Run(() => Syvatec.Forms.BarcodeReaderService.Read("P01002"));
            await app.Until(() => box.Query == "P01002" && Shell.Current.CurrentPage is PickingListsPage);
            await app.Run(() => box.Query = "");
        }

        [Fact]
        public async Task AnAlertRaisesOneNotification()
        {
            await app.SignIn();
            await app.Run(() =>
            {
                // Resetting notified lets each alert notify again. Refresh is then called twice
                // and only one notification is expected, so an alert already notified is not
                // posted again.
                foreach (var i in Forms.LantaVel.PickingListItems.Where(i => i.alert != null))
                    i.alert.notified = false;
                Android.App.NotificationManager.Posted.Clear();
                ViewModel.Refresh();
                ViewModel.Refresh();
            });
            Assert.Equal(new[] { "The customer asks for a gift wrap" }, Android.App.NotificationManager.Posted.Select(n => n.Text));
        }

        /// <summary>
        /// Each case pairs a list and its tab with the page type it opens, from the editable list
        /// page through the read-only and tracking variants.
        /// </summary>
        [Theory]
        [InlineData("PL001", 0, typeof(PickingListPage))]
        [InlineData("PL003", 0, typeof(GlobalPickingListPage))]
        [InlineData("PL004", 1, typeof(PickingListPageReadOnlyRitiro))]
        [InlineData("PL006", 2, typeof(PickingListPageSaveTracking))]
        [InlineData("PL010", 2, typeof(PickingListPageReadOnly))]
        public async Task ARowOpensThePageThatFitsItsListLockedUntilBack(string pickinglist, int tab, System.Type pageType)
        {
            await app.SignIn();
            var page = await app.Open(pickinglist, tab);
            Assert.IsType(pageType, page);
            var list = app.Server.Data["pickinglists"].Single(p => (string)p["pickinglist"] == pickinglist);
            // While the page is open, the server records this device's id as the lock holder; Back
            // clears it to a JSON null.
            Assert.Equal(Syvatec.Forms.Services.SyvatecService.DeviceId, (string)list["locked_by"]);
            await app.Run(() => Shell.Current.SendBackButtonPressed());
            await app.Until(() => list["locked_by"].Type == JTokenType.Null && Shell.Current.Navigation.NavigationStack.Count == 1);
            await Show(0);
        }

        [Fact]
        public async Task AListOpenOnAnotherDeviceIsRefusedWithTheServersReason()
        {
            await app.SignIn();
            await Show(0);
            var list = app.Server.Data["pickinglists"].Single(p => (string)p["pickinglist"] == "PL002");
            // Locking PL002 to "device-2" makes Open return null with the server's reason in the
            // alert; the finally block clears the lock.
            list["locked_by"] = "device-2";
            try
            {
                Assert.Null(await app.Open("PL002", 0));
                await app.Until(() => app.LastAlert != null);
                Assert.Equal("The picking list P01002 is open on another device", app.LastAlert);
            }
            finally
            {
                list["locked_by"] = null;
            }
        }
    }
}
