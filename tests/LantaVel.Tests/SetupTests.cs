/*
 * Checks loading of the store setup through GetSetup. The setup named by RASetup is loaded from
 * the server, and a kept copy covers the case where the server cannot be reached. GetRA_AppSetup
 * lists the server's setups.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;
using Service = LantaVel.Forms.Services.SyvatecService;

namespace LantaVel.Tests
{
    [Collection("app")]
    public class SetupTests
    {
        readonly AppFixture app;
        public SetupTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task TheSetupLoadsAndFallsBackToTheLastOneKeptWhenTheServerCannotBeReached()
        {
            await app.SignIn();
            Assert.True(await app.Run(() => Service.GetSetup()));
            Assert.Equal("STORE", Forms.LantaVel.Setup.name);
            Assert.Equal(1, Forms.LantaVel.Setup.barcode_mandatory);
            Assert.Equal("BAG", Forms.LantaVel.Setup.AuxProducts.Single().productcode);

            var host = Preferences.Get("SyvatecHost", null);
            // Port 1 on loopback refuses connections; with Setup cleared, GetSetup reports failure
            // yet sets Setup back to the STORE setup kept from the earlier load.
            Preferences.Set("SyvatecHost", "127.0.0.1:1");
            try
            {
                Forms.LantaVel.Setup = null;
                Assert.False(await app.Run(() => Service.GetSetup()));
                Assert.Equal("STORE", Forms.LantaVel.Setup.name);
            }
            finally
            {
                Preferences.Set("SyvatecHost", host);
            }
        }

        [Fact]
        public async Task AnUnknownSetupFailsAndKeepsNoSetupOfAnotherName()
        {
            await app.SignIn();
            try
            {
                Forms.LantaVel.RASetup = "NOPE";
                Forms.LantaVel.Setup = null;
                // With an unknown name the call fails and the kept STORE setup is not used, since
                // its name differs.
                Assert.False(await app.Run(() => Service.GetSetup()));
                Assert.Null(Forms.LantaVel.Setup);
            }
            finally
            {
                // The setup name is set back and reloaded so later tests have STORE.
                Forms.LantaVel.RASetup = "STORE";
                await app.Run(() => Service.GetSetup());
            }
        }

        [Fact]
        public async Task GetRA_AppSetupListsTheServersSetups()
        {
            await app.SignIn();
            var records = await app.Run(() => Service.GetRA_AppSetup(Syvatec.Forms.Services.SyvatecService.Connection));
            Assert.Equal(new[] { "STORE", "BASIC" }, records.Select(r => (string)r["name"]));
        }
    }
}
