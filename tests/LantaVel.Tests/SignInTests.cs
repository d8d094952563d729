/*
 * Walks through the login popup and sign-out. A wrong password leaves no user and shows the
 * server's message. Signing in as a supervisor loads the store's seven picking lists in three
 * groups. Logging out clears the user and brings the login popup back.
 */
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Forms.Views;
using Rg.Plugins.Popup.Services;
using Syvatec.Forms.Views;
using Xamarin.Forms;
using Xunit;
using Service = Syvatec.Forms.Services.SyvatecService;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class SignInTests
    {
        readonly AppFixture app;
        public SignInTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task AWrongPasswordShowsTheServersMessageAndTheRightOneLoadsTheStoresLists()
        {
            // Logging out first makes the login popup appear even if an earlier test left a user
            // signed in.
            if (Service.UserInfo != null)
                await app.Run(() => Service.Logout());
            await app.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is LoginPopupPage);
            app.ClearAlert();
            await app.Run(() =>
            {
                var popup = PopupNavigation.Instance.PopupStack.Last();
                AppFixture.Find<Entry>(popup, "User").Text = "anna";
                AppFixture.Find<Entry>(popup, "Password").Text = "wrong";
                ((IButtonController)AppFixture.Find<Button>(popup, "Login")).SendClicked();
            });
            await app.Until(() => app.LastAlert != null);
            Assert.Equal("Wrong user or password", app.LastAlert);
            Assert.Null(Service.UserInfo);

            await app.SignIn("marco", "marco1");
            var groups = await app.Run(async () => Forms.LantaVel.PickingListsPage.ViewModel.ItemsSource.Select(g => g.Key).ToArray());
            Assert.True(Service.CurrentUser.StoreOperator.IsSupervisor);
            // List numbers are sorted before comparing, so only the set matters, while the groups
            // keep the order the lists page shows.
            Assert.Equal(new[] { "PL001", "PL002", "PL003", "PL004", "PL005", "PL006", "PL010" }, Forms.LantaVel.PickingListItems.Select(i => i.pickinglist).OrderBy(i => i));
            Assert.Equal(new[] { "Urgent", "Today", "This week" }, groups);
        }

        [Fact]
        public async Task SignOutClearsTheUserAndTheHomePageAsksAgain()
        {
            await app.SignIn();
            await app.Run(() => Service.Logout());
            await app.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is LoginPopupPage);
            Assert.Null(Service.UserInfo);
            // The home page's view model must also report that no one is logged in.
            Assert.False(((HomePage)Syvatec.Forms.Syvatec.HomePage).ViewModel.IsLogged);
        }
    }
}
