/*
 * Checks the app after launch: the main page is the Flyout shell, the fixture's activity is the
 * current MainActivity and is marked open, and the shell holds four tab routes plus seven menu
 * items in a fixed order.
 */
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Droid;
using Syvatec.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;
        public StartTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task LaunchShowsTheShellWithItsTabsAndMenu()
        {
            var (routes, menu) = await app.Run(async () =>
            {
                var shell = Assert.IsType<Flyout>(Application.Current.MainPage);
                // Menu titles come from the shell's items that are not TabBars, so the tab bar
                // itself is left out.
                return (Flyout.TabBars.Items.Select(i => i.Route).ToArray(), shell.Items.Where(i => !(i is TabBar)).Select(i => i.Title).ToArray());
            });
            Assert.Same(app.Activity, MainActivity.Current);
            Assert.True(MainActivity.AppIsOpen);
            Assert.Equal(new[] { "home", "pickinglists", "checkstocks", "notfounds" }, routes);
            Assert.Equal(new[] { "Settings", "Help", "About", "Notifications", "Messages", "Logout", "User" }, menu);
        }
    }
}
