using System;
using System.IO;
using LANLADOR.AppKit.Core;
using LANLADOR.ConduitApp.Services;
using Xunit;

namespace ConduitApp.Tests
{
    public class AppSettingsTests
    {
        [Fact]
        public void CloudAddressesFollowTheChosenServer()
        {
            Environment.SetEnvironmentVariable("CONDUITAPP_DATA", Directory.CreateTempSubdirectory("settings").FullName);
            var settings = new AppSettings();

            Assert.Equal(DefaultValues.AerosLinkAuthAddresses["Prod"], settings.AerosLinkAuthenticationBaseUrl);
            Assert.Equal(DefaultValues.AerosLinkAddresses["Prod"], settings.AerosLinkDriveBaseUrl);

            settings.AerosBaseUrl = "http://127.0.0.1:5080/";

            Assert.Equal("http://127.0.0.1:5080/auth/", new AppSettings().AerosLinkAuthenticationBaseUrl);
            Assert.Equal("http://127.0.0.1:5080/drive/", new AppSettings().AerosLinkDriveBaseUrl);
        }
    }
}
