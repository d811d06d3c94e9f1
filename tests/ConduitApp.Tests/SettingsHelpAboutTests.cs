using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using App = global::ConduitApp.App;
using Toast = Android.Widget.Toast;
using static ConduitApp.Tests.AppFixture;

namespace ConduitApp.Tests
{
    [Collection("App")]
    public class SettingsHelpAboutTests
    {
        private readonly AppFixture app;

        public SettingsHelpAboutTests(AppFixture app)
        {
            this.app = app;
            app.AgreeToTerms();
        }

        [Theory]
        [InlineData("TracesUploadIsChecked", "AutoUploadTraces", "Auto-Upload Traces")]
        [InlineData("TracesDeleteIsChecked", "AutoDeleteTraces", "Auto-Delete Traces")]
        [InlineData("InspectionsUploadIsChecked", "AutoUploadInspections", "Auto-Upload Inspections")]
        [InlineData("InspectionsDeleteIsChecked", "AutoDeleteInspections", "Auto-Delete Inspections")]
        [InlineData("ReadingsUploadIsChecked", "AutoUploadReadings", "Auto-Upload Readings")]
        [InlineData("ReadingsDeleteIsChecked", "AutoDeleteReadings", "Auto-Delete Readings")]
        [InlineData("ReportsUploadIsChecked", "AutoUploadReports", "Auto-Upload Reports")]
        [InlineData("ReportsDeleteIsChecked", "AutoDeleteReports", "Auto-Delete Reports")]
        [InlineData("OtherUploadIsChecked", "AutoUploadOther", "Auto-Upload Other")]
        [InlineData("OtherDeleteIsChecked", "AutoDeleteOther", "Auto-Delete Other")]
        [InlineData("StartBackgroundServiceOnBoot", "StartBackgroundServiceOnBoot", "Start Service On Boot")]
        public void SettingsControlsWriteAtOnceAndLeavingLogsThem(string control, string setting, string logged)
        {
            var logs = Analytics.Events.Count(e => e.Name == "Settings Modified");
            Toggle(control, true);
            try
            {
                Assert.Equal("True", Preferences.Get(setting, null));
                BackToDashboard();
                WaitFor(() => Analytics.Events.Count(e => e.Name == "Settings Modified") > logs, "the settings event");
                Assert.Equal("True", Analytics.Events.Last(e => e.Name == "Settings Modified").Properties[logged]);
            }
            finally
            {
                Toggle(control, false);
                BackToDashboard();
            }
            Assert.Equal("False", Preferences.Get(setting, null));
        }

        [Fact]
        public void TurningAnalyticsOffStopsAppCenter()
        {
            Toggle("AppCenterAnalytics", false);
            try
            {
                BackToDashboard();
                Assert.False(App.AppSettings.AppCenterAnalytics);
                Assert.Equal("False", Analytics.Events.Last(e => e.Name == "Settings Modified").Properties["AppCenter Analytics"]);
                var kept = Analytics.Events.Count;
                Drawer("About");
                WaitFor(() => Shown is AboutPage, "the about page");
                Assert.Equal(kept, Analytics.Events.Count);
            }
            finally
            {
                Toggle("AppCenterAnalytics", true);
                BackToDashboard();
            }
            Drawer("About");
            WaitFor(() => Analytics.Events.Last().Name == "DrawerMenu Clicked: About", "the drawer event");
            BackToDashboard();
        }

        private static void Toggle(string control, bool value)
        {
            if (!(Shown is SettingsPage))
            {
                Drawer("Settings");
                WaitFor(() => Shown is SettingsPage, "the settings page");
            }
            OnMainThread(() => Shown.BindingContext.GetType().GetProperty(control).SetValue(Shown.BindingContext, value));
        }
    }
}
