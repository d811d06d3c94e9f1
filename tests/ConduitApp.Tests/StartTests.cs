/*
 * Drives the running app through its start-up behaviour: the terms popup and welcome carousel,
 * declining the terms, install tracking, the dashboard's counters and icons, each drawer entry,
 * the log file, analytics events and connectivity changes. Most tests work on the shared
 * in-process app. They post UI work through OnMainThread, wait on conditions with WaitFor, and
 * call BackToDashboard after navigating away so the next test starts on the dashboard. The decline
 * and install tests instead start separate host processes from HostStart on a fresh temp data
 * folder. They exchange text lines with those hosts over standard input and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.FilesBranch;
using LANLADOR.ConduitApp.Pages.ProjectsBranch;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xunit;
using App = global::ConduitApp.App;
using static ConduitApp.Tests.AppFixture;

namespace ConduitApp.Tests
{
    /// <summary>
    /// Tests in the "App" collection run one after another, which matters because they share
    /// App.AppSettings and the shown page.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
            // xUnit builds a new instance per test, so this runs before every test; the
            // first-launch test then checks that the terms were recorded as accepted.
            app.AgreeToTerms();
        }

        [Fact]
        public void FirstLaunchAsksForTheTermsThenWelcomes()
        {
            Assert.IsType<TermsOfUsePopup>(app.FirstPopup);
            Assert.True(App.AppSettings.TermsOfUseAccepted);
            // Images is read by reflection, so the carousel's binding context type is not needed
            // here; if the property were missing, GetProperty would return null and GetValue would
            // throw.
            var images = app.Carousel.BindingContext.GetType().GetProperty("Images").GetValue(app.Carousel.BindingContext);
            Assert.Equal(3, ((System.Collections.ICollection)images).Count);
        }

        [Fact]
        public void DecliningTheTermsClosesTheApp()
        {
            // A new empty temp folder gives the child host no stored preferences, as on a first
            // launch.
            var data = Directory.CreateTempSubdirectory("declined").FullName;
            var start = HostStart(data);
            using (var process = Process.Start(start))
            {
                string line;
                // The loop has an empty body and only skips output until the terms popup is
                // reported; a null line means the host closed its output.
                while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Shown: TermsOfUsePopup"))
                {
                }
                process.StandardInput.WriteLine("tap DeclineTapped");
                // If output ends before "Activity: finish", line is null and the assertion below
                // fails.
                while ((line = process.StandardOutput.ReadLine()) != null && line != "Activity: finish")
                {
                }
                Assert.Equal("Activity: finish", line);
                process.StandardInput.Close();
                // The 30000 ms bound makes a hung host fail the test instead of blocking it.
                Assert.True(process.WaitForExit(30000));
            }
            // Declining must persist TermsOfUseAccepted as the string "False" in that folder's
            // preferences.json.
            Assert.Contains("\"TermsOfUseAccepted\": \"False\"", File.ReadAllText(Path.Combine(data, "preferences.json")));
        }

        [Fact]
        public void OnlyTheFirstStartOnADataFolderIsANewInstall()
        {
            var data = Directory.CreateTempSubdirectory("installed").FullName;
            var installs = 0;
            // Both runs share one data folder; only the first may report a new install, so
            // installs must end at 1.
            for (var run = 0; run < 2; run++)
            {
                using (var process = Process.Start(HostStart(data)))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("AppCenter: TrackEvent New Session"))
                    {
                        // Only lines before "New Session" are read, so a "New Install" event sent
                        // after it would not be counted.
                        installs += line.StartsWith("AppCenter: TrackEvent New Install") ? 1 : 0;
                    }
                    // A null line means the host ended without ever reporting a new session.
                    Assert.NotNull(line);
                    process.StandardInput.WriteLine("quit");
                    Assert.True(process.WaitForExit(30000));
                }
            }
            Assert.Equal(1, installs);
            // The folder is removed only when the assertions above pass.
            Directory.Delete(data, true);
        }

        [Fact]
        public void DashboardShowsTheCountsAndIcons()
        {
            // The device and queue counts are strings, while the synced count is an int.
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            Assert.Equal("0", dashboard.CurrentlyOnDevice);
            Assert.Equal("0", dashboard.CurrentlyInQueue);
            Assert.Equal(0, dashboard.NumberOfFilesSyncedToAeros);
            Assert.True(dashboard.ConnectedToWifi);
            Assert.True(dashboard.BluetoothEnabled);
            Assert.False(dashboard.ConnectedToAeros);
        }

        [Theory]
        [InlineData("Local files", typeof(LocalFilesListPage))]
        [InlineData("Connect device", typeof(BluetoothDevicesPage))]
        [InlineData("Configure inspection naming", typeof(ConfigureInspectionNamingPopup))]
        [InlineData("Settings", typeof(SettingsPage))]
        [InlineData("Help", typeof(HelpPage))]
        [InlineData("About", typeof(AboutPage))]
        [InlineData("Sign in to aeRos", typeof(SignInPage))]
        public void DrawerEntriesOpenTheirPage(string entry, Type page)
        {
            Drawer(entry);
            // Navigation is awaited rather than checked at once; the page name labels the wait.
            WaitFor(() => Shown.GetType() == page, page.Name);
            BackToDashboard();
        }

        [Fact]
        public void ResettingTheCounterZeroesTheSyncedCount()
        {
            // Starting from 5 makes the reset visible; the entry named by
            // Translations.DrawerMenu_EZDrive is the one expected to zero it.
            App.AppSettings.AerosSyncedCounter = 5;
            Drawer(Translations.DrawerMenu_EZDrive);
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            WaitFor(() => dashboard.NumberOfFilesSyncedToAeros == 0, "the synced count");
            Assert.Equal(0, App.AppSettings.AerosSyncedCounter);
        }

        [Fact]
        public void TheLogFileGrows()
        {
            var log = Path.Combine(app.DataFolder, "Logs", "FlexApp.Log");
            WaitFor(() => File.Exists(log), "the log file");
            var size = new FileInfo(log).Length;
            Drawer("Help");
            WaitFor(() => Shown is HelpPage, "the help page");
            // Opening Help must append to the log, measured against the length taken before.
            WaitFor(() => new FileInfo(log).Length > size, "a longer log");
            BackToDashboard();
        }

        [Fact]
        public void AnalyticsEventsReachAppCenter()
        {
            // "New Session" is already present from start-up, before any drawer entry is used.
            Assert.Contains(Analytics.Events, e => e.Name == "New Session");
            Drawer("About");
            WaitFor(() => Analytics.Events.Any(e => e.Name == "DrawerMenu Clicked: About"), "the drawer event");
            WaitFor(() => Shown is AboutPage, "the about page");
            BackToDashboard();
        }

        [Fact]
        public void ConnectivityChangesReachTheDashboard()
        {
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            // The finally restores Internet access even if the wait fails, so later tests are not
            // left offline.
            OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
            try
            {
                WaitFor(() => !dashboard.ConnectedToWifi, "the Wi-Fi icon to go off");
            }
            finally
            {
                OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
            }
            WaitFor(() => dashboard.ConnectedToWifi, "the Wi-Fi icon to come back");
        }
    }
}
