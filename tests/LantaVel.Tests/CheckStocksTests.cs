/*
 * Checks the stock lookup: the GTIN barcode rule, that only the shown page takes a scanned
 * barcode, the message that blocks a bad barcode, and stock per variant here and in other stores.
 * Page signs in, navigates to the page and returns its view model. Search fills the code and
 * barcode, validates them, checks the command is enabled, runs it and waits until the view model
 * is no longer busy.
 */
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Forms.ViewModels;
using LantaVel.Forms.Views;
using Syvatec.Forms.ValidationRules;
using Xamarin.Forms;
using Xunit;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class CheckStocksTests
    {
        readonly AppFixture app;
        public CheckStocksTests(AppFixture app) => this.app = app;

        /// <summary>
        /// The valid codes have 13, 8, 12 and 14 digits. The invalid ones are the first code with
        /// its last digit changed, the same code without its last digit, and a code with a letter
        /// in it.
        /// </summary>
        [Theory]
        [InlineData("8001230000015", true)]
        [InlineData("96385074", true)]
        [InlineData("036000291452", true)]
        [InlineData("10012345000017", true)]
        [InlineData("8001230000016", false)]
        [InlineData("800123000001", false)]
        [InlineData("80012300000A5", false)]
        public void TheBarcodeRuleTakesGtinsWithTheirCheckDigit(string code, bool valid) =>
            Assert.Equal(valid, new GTINBarcodeRule<string>().Check(code));

        async Task<CheckStocksViewModel> Page()
        {
            await app.SignIn();
            await app.Run(() => Shell.Current.GoToAsync("//main/checkstocks"));
            // Navigation completes later, so the test waits for the page before reading its view
            // model.
            await app.Until(() => Shell.Current.CurrentPage is CheckStocksPage);
            return await app.Run(async () => ((CheckStocksPage)Shell.Current.CurrentPage).ViewModel);
        }

        async Task Search(CheckStocksViewModel vm, string code, string barcode)
        {
            await app.Run(async () =>
            {
                vm.ProductCode.Value = code;
                vm.ProductBarcode.Value = barcode;
                // The command's state follows validation, so Validate runs before CanExecute is
                // checked.
                await vm.Validate();
            });
            Assert.True(vm.SearchCommand.CanExecute(null));
            await app.Run(() => vm.SearchCommand.Execute(null));
            await app.Until(() => !vm.IsBusy);
        }

        /// <summary>
        /// Each row of the second dimension becomes "code:stock here:other stores". For example,
        /// "M:0:Roma=5,Torino=1" is size M with 0 here, 5 in Roma and 1 in Torino; with no local
        /// stock the middle part is empty, as in "-::Roma=3".
        /// </summary>
        static string[] Stock(CheckStocksViewModel vm) =>
            vm.Dimensions2.Select(d => $"{d.Code}:{d.stock?.tosell}:{string.Join(",", d.OtherStore.Select(o => o.Description + "=" + o.stock.tosell))}").ToArray();

        [Fact]
        public async Task OnlyTheShownPageTakesAScannedBarcode()
        {
            var vm = await Page();
            await app.Run(() => Shell.Current.GoToAsync("//main/pickinglists"));
            // While another page is shown, a scan leaves the barcode null; after going back to
            // this page, the same scan fills it.
            await app.Run(() => { vm.ProductBarcode.Value = null; Syvatec.Forms.BarcodeReaderService.Read("96385074"); });
            Assert.Null(await app.Run(async () => vm.ProductBarcode.Value));
            await Page();
            await app.Run(() => Syvatec.Forms.BarcodeReaderService.Read("96385074"));
            await app.Until(() => vm.ProductBarcode.Value == "96385074" && !vm.IsBusy);
        }

        [Fact]
        public async Task ABadBarcodeKeepsTheSearchDisabledWithItsMessage()
        {
            var vm = await Page();
            await app.Run(async () =>
            {
                vm.ProductCode.Value = null;
                vm.ProductBarcode.Value = "8001230000016";
                await vm.Validate();
            });
            Assert.False(vm.SearchCommand.CanExecute(null));
            Assert.Equal("Invalid barcode", vm.ProductBarcode.Error);
        }

        [Fact]
        public async Task ABarcodeShowsItsVariantsStockHereAndInTheOtherStores()
        {
            var vm = await Page();
            await Search(vm, null, "8001230001029");
            // The first variant of the first dimension, RED, is selected, and the rows show its
            // sizes.
            Assert.Equal("RED", vm.Dimension1.Code);
            Assert.Equal(new[] { "S:2:", "M:0:Roma=5,Torino=1" }, Stock(vm));
            Assert.Equal(new[] { true, false }, vm.Dimensions1.Select(d => d.Selected));

            // Choosing the second entry of the first dimension replaces the rows with that
            // variant's stock.
            await app.Run(() => vm.Dimension1 = vm.Dimensions1[1]);
            Assert.Equal(new[] { "S:0:Roma=2", "M:4:" }, Stock(vm));
        }

        [Fact]
        public async Task AProductWithoutSecondDimensionHasOneRowAndAnUnknownCodeShowsTheServersMessage()
        {
            var vm = await Page();
            await Search(vm, "P4", null);
            // A product with no second dimension has a single row coded "-".
            Assert.Equal(new[] { "-:2:" }, Stock(vm));
            await app.Run(() => vm.Dimension1 = vm.Dimensions1.Single(d => d.Code == "GREEN"));
            Assert.Equal(new[] { "-::Roma=3" }, Stock(vm));

            app.ClearAlert();
            // For an unknown code, the alert carries the server's message and the page has no
            // stocks to show.
            await Search(vm, "NOPE", null);
            await app.Until(() => app.LastAlert != null);
            Assert.Equal("Product NOPE not found", app.LastAlert);
            Assert.False(vm.HasProductStocks);
        }
    }
}
