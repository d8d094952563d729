using System.Linq;
using System.Threading.Tasks;
using LantaVel.Droid;
using Syvatec.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LantaVel.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task LaunchShowsTheShellWithItsTabsAndAsksToSignIn()
        {
            var activity = await FormsAppCompatActivity.Launch<MainActivity>();
            var routes = await MainLooper.InvokeAsync(async () =>
            {
                await Task.Delay(100);
                var shell = Assert.IsType<Flyout>(Application.Current.MainPage);
                Assert.IsType<LoginPopupPage>(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last());
                return Flyout.TabBars.Items.Select(i => i.Route).ToArray();
            });
            Assert.Same(activity, MainActivity.Current);
            Assert.True(MainActivity.AppIsOpen);
            Assert.Equal(new[] { "home", "pickinglists", "checkstocks", "notfounds" }, routes);
        }
    }
}
