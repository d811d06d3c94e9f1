/*
 * Checks that the authentication and drive addresses in the settings follow the chosen server: the
 * production defaults first, then a custom base address with the auth/ and drive/ paths appended
 * to it.
 */
using LANLADOR.AppKit.Core;
using Xunit;
using App = global::ConduitApp.App;

namespace ConduitApp.Tests
{
    [Collection("App")]
    public class AppSettingsTests
    {
        public AppSettingsTests(AppFixture app)
        {
        }

        [Fact]
        public void CloudAddressesFollowTheChosenServer()
        {
            var settings = App.AppSettings;
            Assert.Equal(DefaultValues.AerosLinkAuthAddresses["Prod"], settings.AerosLinkAuthenticationBaseUrl);
            Assert.Equal(DefaultValues.AerosLinkAddresses["Prod"], settings.AerosLinkDriveBaseUrl);

            settings.AerosBaseUrl = "http://127.0.0.1:5080/";
            try
            {
                Assert.Equal("http://127.0.0.1:5080/auth/", settings.AerosLinkAuthenticationBaseUrl);
                Assert.Equal("http://127.0.0.1:5080/drive/", settings.AerosLinkDriveBaseUrl);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave the shared
                // settings pointing at the custom server for later tests in the same collection.
                settings.AerosBaseUrl = DefaultValues.AerosLinkBaseUrls["Prod"];
            }
        }
    }
}
