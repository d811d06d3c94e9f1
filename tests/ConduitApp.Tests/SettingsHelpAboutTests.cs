/*
 * Exercises the Settings, Help and About screens. It toggles settings view-model properties by
 * reflection and checks Preferences and the "Settings Modified" analytics event. It also opens
 * help entries (image carousels, web pages and cached PDFs), e-mails zipped logs, and opens the
 * licence and legal documents. The helpers are Toggle, Open, TapEntry, Find, Offline and
 * WithCachedCopy. Offline wraps WithCachedCopy, so the cached PDF exists only while the network is
 * off. Offline always ends online on the dashboard. The class has no Dispose, so every test
 * returns to the dashboard itself, mostly inside finally.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using LANLADOR.AppKit.aeRosLink.Messages;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Popups;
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
            // Events logged before the test are counted, so only a new "Settings Modified" event
            // satisfies the wait.
            var logs = Analytics.Events.Count(e => e.Name == "Settings Modified");
            Toggle(control, true);
            try
            {
                // The switch writes its preference as soon as it changes, stored as the string
                // "True", before the page is left.
                Assert.Equal("True", Preferences.Get(setting, null));
                BackToDashboard();
                WaitFor(() => Analytics.Events.Count(e => e.Name == "Settings Modified") > logs, "the settings event");
                // Leaving the page logs one event, whose property named by logged carries the new
                // value.
                Assert.Equal("True", Analytics.Events.Last(e => e.Name == "Settings Modified").Properties[logged]);
            }
            finally
            {
                // The control is switched back off in finally, and the final assertion checks that
                // this write also reaches Preferences.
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
                // With analytics off, opening About must add no event at all.
                var kept = Analytics.Events.Count;
                Open<AboutPage>("About");
                Assert.Equal(kept, Analytics.Events.Count);
            }
            finally
            {
                Toggle("AppCenterAnalytics", true);
                BackToDashboard();
            }
            // Once analytics is back on, opening About logs exactly one more drawer-click event.
            var clicks = Analytics.Events.Count(e => e.Name == "DrawerMenu Clicked: About");
            Open<AboutPage>("About");
            Assert.Equal(clicks + 1, Analytics.Events.Count(e => e.Name == "DrawerMenu Clicked: About"));
            BackToDashboard();
        }

        [Fact]
        public void HelpSectionsExpandWhenTapped()
        {
            var page = Open<HelpPage>("Help");
            var section = ((HelpPageViewModel)page.BindingContext).HelpListViewItems[1];
            OnMainThread(() =>
            {
                var list = page.FindByName<ListView>("HelpList");
                // The row tap is raised by hand through the ListView. It must expand section 1 and
                // leave no row selected.
                list.NotifyRowTapped(1, list.TemplatedItems[1]);
            });
            Assert.True(section.Expanded);
            Assert.Null(page.FindByName<ListView>("HelpList").SelectedItem);
            BackToDashboard();
        }

        [Theory]
        [InlineData(0, "InspectionCarousel.Android.InspectionBTImage", 9)]
        [InlineData(1, "FlexScanCarousel.Android.FlexScanBTImage", 8)]
        public void PairingHelpShowsItsImages(int entry, string images, int count)
        {
            TapEntry(Open<HelpPage>("Help"), 0, entry);
            WaitFor(() => Shown is ImagesCarouselPopup, "the pairing carousel");
            var carousel = Shown.BindingContext;
            // The test goes back to the dashboard before asserting, so a failing assertion still
            // leaves the dashboard shown. The carousel view model is read by reflection
            // afterwards.
            BackToDashboard();
            Assert.Equal(Translations.BluetoothPairingHelp, carousel.GetType().GetProperty("Title").GetValue(carousel));
            var shown = (System.Collections.Generic.IList<string>)carousel.GetType().GetProperty("Images").GetValue(carousel);
            Assert.Equal(count, shown.Count);
            Assert.All(shown, image =>
            {
                // Each image must carry the expected resource prefix and exist as an embedded
                // resource in the assembly that holds HelpPage.
                Assert.Contains(images, image);
                Assert.NotNull(typeof(HelpPage).Assembly.GetManifestResourceStream(image));
            });
        }

        [Theory]
        [InlineData(WebNavigationResult.Failure, true)]
        [InlineData(WebNavigationResult.Success, false)]
        public void ProductLinksOpenTheirWebPage(WebNavigationResult result, bool fails)
        {
            TapEntry(Open<HelpPage>("Help"), 2, 0);
            WaitFor(() => Shown is WebViewPage, "the web page");
            var page = (WebViewPage)Shown;
            Assert.Equal(DefaultValues.FS300FlexScanSiteUrl, page.ViewModel.URL);
            var toasts = Toast.Shown.Count;
            OnMainThread(() =>
            {
                // The navigation events are raised by hand on the WebView. Navigating sets IsBusy.
                // A Failure result closes the page with a toast, while Success clears IsBusy and
                // the page stays.
                IWebViewController view = page.FindByName<WebView>("WebViewPageView");
                view.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, page.ViewModel.URL));
                Assert.True(page.ViewModel.IsBusy);
                view.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, page.ViewModel.URL, result));
            });
            if (fails)
            {
                WaitFor(() => Shown is HelpPage, "the web page to close");
                WaitFor(() => Toast.Shown.Count > toasts, "the failure toast");
                Assert.Equal(Translations.FailedToDisplayPDFAreYouConnectedToTheInternet, Toast.Shown.Last());
            }
            else
            {
                Assert.False(page.ViewModel.IsBusy);
                Assert.Same(page, Shown);
            }
            BackToDashboard();
        }

        [Fact]
        public void ProductLinksWithoutNetworkOnlySaySo()
        {
            var toasts = Toast.Shown.Count;
            Offline(() =>
            {
                // Offline, this entry only shows a toast and stays on the Help page.
                TapEntry(Open<HelpPage>("Help"), 3, 0);
                WaitFor(() => Toast.Shown.Count > toasts, "the no-network toast");
                Assert.IsType<HelpPage>(Shown);
            });
            Assert.Equal(Translations.NoInternetDetectedAndNoCachedVersionCurrentlyAvailablePleaseTryAgainLater, Toast.Shown.Last());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GuidesShowTheirCachedCopy(bool cached)
        {
            var toasts = Toast.Shown.Count;
            Offline(() => WithCachedCopy(cached ? "FS200QuickStartGuide.pdf" : null, copy =>
            {
                // Help section 1, entry 1 opens the guide. With a cached copy present, the viewer
                // shows that exact path. Without one, only the toast appears.
                TapEntry(Open<HelpPage>("Help"), 1, 1);
                if (cached)
                {
                    WaitFor(() => Shown is LocalPDFViewerPage, "the guide");
                    Assert.Equal(copy, ((LocalPDFViewerPage)Shown).ViewModel.PDFPath);
                }
                else
                {
                    WaitFor(() => Toast.Shown.Count > toasts, "the no-copy toast");
                    Assert.Equal(Translations.NoInternetDetectedAndNoCachedVersionCurrentlyAvailablePleaseTryAgainLater, Toast.Shown.Last());
                    Assert.IsType<HelpPage>(Shown);
                }
            }));
        }

        [Theory]
        [InlineData("Help", "support@vendor.example", true)]
        [InlineData("Help", "support@vendor.example", false)]
        [InlineData("About", "support@logs.example", true)]
        [InlineData("About", "support@logs.example", false)]
        public void EmailLogsZipsTheLogsForSupport(string entry, string to, bool includeEmail)
        {
            var last = Email.LastMessage;
            // Whether the signed-in user's e-mail appears in the body depends on this setting.
            App.AppSettings.IncludeEmailWithCrashReports = includeEmail;
            App.AerosLinkAccountService.UpdateAccountInfo(new AerosLinkAccountStatus
            {
                UserName = "user@example.org",
                UserUuid = "u1",
                OrganizationName = "Personal Folder",
                OrganizationId = "org1",
                Token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                    claims: new[] { new Claim("aeros", "{\"email\": \"user@example.org\", \"userUuid\": \"u1\"}") },
                    expires: DateTime.UtcNow.AddHours(1)))
            });
            try
            {
                Drawer(entry);
                WaitFor(() => Shown is HelpPage || Shown is AboutPage, entry);
                Tap(Shown.BindingContext, "EmailLogs");
                WaitFor(() => Email.LastMessage != last, "the e-mail");
            }
            finally
            {
                // The setting is reset and the account signed out even on failure, because the app
                // is shared.
                App.AppSettings.IncludeEmailWithCrashReports = false;
                App.AerosLinkAccountService.SignOut().Wait();
                BackToDashboard();
            }
            var message = Email.LastMessage;
            Assert.Equal(new[] { to }, message.To);
            Assert.Equal("FlexApp Error Log", message.Subject);
            Assert.Contains("Platform:Android", message.Body);
            Assert.Contains("AppVersion:" + VersionTracking.CurrentVersion, message.Body);
            // With the setting on, the body has "Email:" followed by the address and a space. With
            // it off, it has "Email: " and nothing more.
            Assert.Contains(includeEmail ? "Email:user@example.org " : "Email: ", message.Body);
            var zip = Assert.Single(message.Attachments).FullPath;
            Assert.Equal(Path.Combine(FileSystem.CacheDirectory, "Export"), Path.GetDirectoryName(zip));
            // The zip name is FlexAppLogs_ plus a timestamp of a four-digit group and five "-dd"
            // groups.
            Assert.Matches(@"^FlexAppLogs_\d{4}(-\d\d){5}\.zip$", Path.GetFileName(zip));
            using (var archive = ZipFile.OpenRead(zip))
            {
                // Backslashes are turned into slashes before the comparison, so the entry matches
                // whichever path separator the zip used.
                Assert.Contains(archive.Entries, e => e.FullName.Replace('\\', '/') == "Logs/FlexApp.Log");
            }
        }

        [Theory]
        [InlineData("Help")]
        [InlineData("About")]
        public void EmailLogsWithoutTheLogFolderOpensNoEmail(string entry)
        {
            var last = Email.LastMessage;
            var logs = Path.Combine(app.DataFolder, "Logs");
            Drawer(entry);
            WaitFor(() => Shown is HelpPage || Shown is AboutPage, entry);
            try
            {
                OnMainThread(() =>
                {
                    // The folder is moved and the link tapped in one main-thread call, so nothing
                    // else runs in between. The folder is put back in finally.
                    Directory.Move(logs, logs + ".away");
                    Tap(Shown.BindingContext, "EmailLogs");
                });
            }
            finally
            {
                OnMainThread(() => Directory.Move(logs + ".away", logs));
                BackToDashboard();
            }
            // Without the Logs folder, no e-mail is opened, so the last message is still the same
            // object.
            Assert.Same(last, Email.LastMessage);
        }

        [Fact]
        public void AboutShowsTheVersionAndLicencesOpenTheirEula()
        {
            var about = (AboutPageViewModel)Open<AboutPage>("About").BindingContext;
            Assert.False(string.IsNullOrEmpty(about.VersionNumber));
            Assert.Equal(VersionTracking.CurrentVersion, about.VersionNumber);
            Tap(about, "SoftwareLicensesTapped");
            WaitFor(() => Shown is ThirdPartyLibrariesPopup, "the licences");
            var popup = Shown;
            var libraries = ((ThirdPartyLibrariesPopupViewModel)popup.BindingContext).Libraries;
            // The licences popup lists 11 libraries.
            Assert.Equal(11, libraries.Count);
            Offline(() => WithCachedCopy("NLog.pdf", copy =>
            {
                // Selecting the NLog row, while offline with a cached copy, opens that copy.
                OnMainThread(() => Find<ListView>(popup).SelectedItem = libraries.First(l => l.Name == "NLog"));
                WaitFor(() => Shown is LocalPDFViewerPage, "the NLog licence");
                Assert.Equal(copy, ((LocalPDFViewerPage)Shown).ViewModel.PDFPath);
            }));
            // The app's log file must record the EULA URL for the NLog licence.
            Assert.Contains("Eula URL is :https://github.com/NLog/NLog/", File.ReadAllText(Path.Combine(app.DataFolder, "Logs", "FlexApp.Log")));
        }

        [Theory]
        [InlineData(false, "TermsOfUseTapped", "TermsOfUse.pdf")]
        [InlineData(false, "CookiesPolicyTapped", "CookiesPolicy.pdf")]
        [InlineData(false, "PrivacyPolicyTapped", null)]
        [InlineData(true, "TermsOfUseTapped", "TermsOfUse.pdf")]
        [InlineData(true, "CookiesPolicyTapped", "CookiesPolicy.pdf")]
        [InlineData(true, "PrivacyPolicyTapped", null)]
        public void LegalLinksOpenTheirDocument(bool termsPopup, string link, string pdf)
        {
            // The links are reached either from a Terms of Use popup pushed by hand or from the
            // About page.
            if (termsPopup)
            {
                OnMainThread(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new TermsOfUsePopup()));
                WaitFor(() => Shown is TermsOfUsePopup, "the terms of use");
            }
            else
            {
                Open<AboutPage>("About");
            }
            var page = Shown;
            Offline(() => WithCachedCopy(pdf, copy =>
            {
                Tap(page.BindingContext, link);
                if (pdf == null)
                {
                    // The privacy link opens the browser instead of a PDF. Afterwards the
                    // dashboard is shown when the terms popup was used, and the About page
                    // otherwise.
                    WaitFor(() => Browser.LastUri == DefaultValues.PrivacyPolicyUrl, "the browser");
                    WaitFor(() => Shown.GetType() == (termsPopup ? typeof(UploadPage) : typeof(AboutPage)), "the page under the link");
                }
                else
                {
                    WaitFor(() => Shown is LocalPDFViewerPage, pdf);
                    Assert.Equal(copy, ((LocalPDFViewerPage)Shown).ViewModel.PDFPath);
                }
            }));
            // None of the links may clear the accepted terms.
            Assert.True(App.AppSettings.TermsOfUseAccepted);
        }

        /// <summary>
        /// Opens Settings only if it is not already shown, then sets the named view-model property
        /// by reflection on the main thread.
        /// </summary>
        private static void Toggle(string control, bool value)
        {
            if (!(Shown is SettingsPage))
            {
                Drawer("Settings");
                WaitFor(() => Shown is SettingsPage, "the settings page");
            }
            OnMainThread(() => Shown.BindingContext.GetType().GetProperty(control).SetValue(Shown.BindingContext, value));
        }

        /// <summary>
        /// Opens the drawer entry, waits for a page of type T and returns it.
        /// </summary>
        private static T Open<T>(string entry) where T : Page
        {
            Drawer(entry);
            WaitFor(() => Shown is T, typeof(T).Name);
            return (T)Shown;
        }

        /// <summary>
        /// Runs the Tapped command of the given sub-item within the given section of the help list.
        /// </summary>
        private static void TapEntry(HelpPage page, int section, int entry)
        {
            OnMainThread(() => ((HelpPageViewModel)page.BindingContext).HelpListViewItems[section].SubItems[entry].Tapped.Execute(null));
        }

        /// <summary>
        /// Depth-first search: returns the element itself if it is a T, otherwise the first match
        /// among its logical children, or null if there is none.
        /// </summary>
        private static T Find<T>(Element element) where T : Element
        {
            return element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Runs the action with no network, so nothing is downloaded, then goes back to the dashboard online.
        /// </summary>
        private static void Offline(Action action)
        {
            OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
            try
            {
                action();
            }
            finally
            {
                OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                BackToDashboard();
            }
        }

        /// <summary>
        /// A null name writes nothing and passes null to the action. Otherwise a file holding only
        /// a PDF header is written to CachedUserGuides and deleted afterwards, even when the action
        /// throws.
        /// </summary>
        private void WithCachedCopy(string name, Action<string> action)
        {
            var copy = name == null ? null : Path.Combine(app.DataFolder, "CachedUserGuides", name);
            if (copy != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.WriteAllText(copy, "%PDF-1.4");
            }
            try
            {
                action(copy);
            }
            finally
            {
                if (copy != null)
                {
                    File.Delete(copy);
                }
            }
        }
    }
}
