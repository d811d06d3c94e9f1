/*
 * Runs the app's cloud account flows against a local server process that AerosServer starts once
 * for the test class. The server's seeded accounts cover a single personal folder, a personal
 * folder plus a shared team, an admin role and an account with no organizations. Each test points
 * the app's base address at that server, and Dispose restores network access, answers open
 * dialogs, returns to the dashboard, signs out and puts back the production address. Helpers open
 * pages from the drawer, fill view-model properties by reflection and tap commands. Assertions
 * read dialogs, toasts, drawer entries, stored settings and the server's request log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Widget;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.AppKit.aeRosLink.Clients;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.aeRosLink.Services;
using LANLADOR.ConduitApp.Pages.LoginBranch;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.LoginBranch;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using App = global::ConduitApp.App;
using static ConduitApp.Tests.AppFixture;

namespace ConduitApp.Tests
{
    /// <summary>
    /// The cloud stand-in, started once for the cloud tests on a free loopback port, with its seeded accounts.
    /// </summary>
    public sealed class AerosServer : IDisposable
    {
        /// <summary>
        /// Shared by every seeded account, and the default password for the sign-in helpers.
        /// </summary>
        public const string Password = "Secret-19x";
        private readonly Process process;
        /// <summary>
        /// Holds the seed file and the drive folder, and is deleted with its contents on Dispose.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("aeros").FullName;
        /// <summary>
        /// Filled by the output event handler on another thread, so every access goes through a
        /// lock on this list.
        /// </summary>
        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Picks a free loopback port, writes the seed accounts, launches the server with dotnet,
        /// and blocks until it reports that it is listening.
        /// </summary>
        public AerosServer()
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            // In a $$ raw string, interpolation needs double braces, so the single braces of the
            // JSON stay literal.
            File.WriteAllText(Path.Combine(folder, "seed.json"), $$"""
                [{"email": "one@x.c", "password": "{{Password}}", "firstName": "O", "lastName": "N", "organizations": [{"id": "p1", "name": "Personal Folder (one)", "folderType": "Personal"}]},
                 {"email": "two@x.c", "password": "{{Password}}", "firstName": "T", "lastName": "W", "organizations": [{"id": "p2", "name": "Personal Folder (two)", "folderType": "Personal"}, {"id": "team", "name": "Team", "folderType": "Shared"}]},
                 {"email": "admin@x.c", "password": "{{Password}}", "firstName": "A", "lastName": "D", "adminRoles": ["OrgAdmin"]},
                 {"email": "gone@x.c", "password": "{{Password}}", "firstName": "G", "lastName": "N"}]
                """);
            // The server DLL is found relative to the test output folder. Because BaseDirectory
            // ends in a separator, the two GetDirectoryName calls reach the folder that contains
            // the output folder, and that folder's name is reused as a segment of the server's
            // path.
            var dll = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AerosLinkServer/bin", Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(AppContext.BaseDirectory))), "net10.0/AerosLinkServer.dll");
            // The relative seed.json and drive arguments resolve against the working folder, which
            // is where the seed was written.
            process = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" --accounts seed.json --drive drive --urls {Url}") { WorkingDirectory = folder, RedirectStandardOutput = true } };
            process.OutputDataReceived += (sender, e) =>
            {
                lock (log)
                {
                    // The null Data sent when the stream closes is stored as an empty line, so
                    // readers never see null entries.
                    log.Add(e.Data ?? "");
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            // The fixture fails if the listening line does not appear within 30 seconds.
            Assert.True(SpinWait.SpinUntil(() => Log.Any(line => line.Contains("Now listening")), 30000), "the cloud stand-in did not start");
        }

        /// <summary>
        /// The stand-in's output: one line per request, "METHOD /path status".
        /// </summary>
        public string[] Log
        {
            get
            {
                lock (log)
                {
                    // Returns a copy, so callers can count lines while output keeps arriving.
                    return log.ToArray();
                }
            }
        }

        public string Url { get; }

        /// <summary>
        /// The folder that holds the drive's files.
        /// </summary>
        public string Drive => Path.Combine(folder, "drive");

        /// <summary>
        /// Kills the server and waits for it to exit before deleting its folder, so the folder is
        /// not removed under a running process.
        /// </summary>
        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }

    [Collection("App")]
    public class CloudAccountTests : IClassFixture<AerosServer>, IDisposable
    {
        private readonly AppFixture app;
        private readonly AerosServer server;

        /// <summary>
        /// Per test, this accepts the terms, points the app at this class's server and clears
        /// recorded toasts, so toast assertions see only this test's toasts.
        /// </summary>
        public CloudAccountTests(AppFixture app, AerosServer server)
        {
            this.app = app;
            this.server = server;
            app.AgreeToTerms();
            App.AppSettings.AerosBaseUrl = server.Url;
            Toast.ClearShown();
        }

        public void Dispose()
        {
            // Restored first, since one case switches network access off.
            OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
            // Each open dialog is answered with its last button, and this repeats until none is
            // open; a dialog with no buttons is answered with null.
            while (Dialog() != null)
            {
                Dialog().Answer(Dialog().Buttons.LastOrDefault());
            }
            BackToDashboard();
            // Signing out, restoring the production address and forgetting the last email let the
            // next test start signed out with the defaults.
            App.AerosLinkAccountService.SignOut().Wait();
            App.AppSettings.AerosBaseUrl = DefaultValues.AerosLinkBaseUrls["Prod"];
            App.AppSettings.Remove("LastEmailLoggedInWith");
        }

        /// <summary>
        /// The first open dialog, or null when none is open.
        /// </summary>
        private static Dialog Dialog() => Dialogs.Open.FirstOrDefault();

        private static Dialog WaitForDialog()
        {
            WaitFor(() => Dialog() != null, "a dialog");
            return Dialog();
        }

        /// <summary>
        /// Reads the drawer's menu titles on the main thread. When signed in, the first entry shows
        /// the account and its organization.
        /// </summary>
        private static string[] DrawerEntries() => OnMainThread(() => ((DrawerPageViewModel)((FlyoutPage)Application.Current.MainPage).Flyout.BindingContext)
            .DrawerComponentVM.Menus.Select(menu => menu.MenuTitle).ToArray());

        /// <summary>
        /// Opens the sign-in page from the drawer. With a command, it taps that command there and
        /// waits until the view model shown is a T. Without a command, T must be the sign-in view
        /// model, or the cast throws.
        /// </summary>
        private static T Open<T>(string entry, string command = null)
        {
            Drawer(entry);
            WaitFor(() => Shown is SignInPage, "the sign-in page");
            if (command != null)
            {
                Tap(Shown.BindingContext, command);
                WaitFor(() => Shown.BindingContext is T, typeof(T).Name);
            }
            return (T)Shown.BindingContext;
        }

        /// <summary>
        /// Sets each named property on the main thread; a misspelled name makes GetProperty return
        /// null and the SetValue call throw.
        /// </summary>
        private static void Enter(object viewModel, params (string Property, string Text)[] fields)
        {
            OnMainThread(() =>
            {
                foreach (var field in fields)
                {
                    viewModel.GetType().GetProperty(field.Property).SetValue(viewModel, field.Text);
                }
            });
        }

        /// <summary>
        /// Only starts the sign-in; callers wait for the dialog or toast that follows.
        /// </summary>
        private static void SignIn(string email, string password = AerosServer.Password)
        {
            var page = Open<SignInPageViewModel>(Translations.DrawerMenu_SigninaeROS);
            Enter(page, ("Username", email), ("Password", password));
            Tap(page, "SignInCommand");
        }

        /// <summary>
        /// Accepts the information dialog and waits for the dashboard with the service signed in,
        /// so it suits only accounts that land on the dashboard after that single dialog.
        /// </summary>
        private static void SignedIn(string email)
        {
            SignIn(email);
            WaitForDialog().Answer("OK");
            WaitFor(() => Shown is UploadPage && App.AerosLinkAccountService.IsSignedIn, "the dashboard, signed in");
        }

        [Fact]
        public void SigningInWithOneOrganizationPicksIt()
        {
            SignIn("one@x.c");
            var info = WaitForDialog();
            // Title and message are compared together as a tuple.
            Assert.Equal((Translations.ForYourInfo, Translations.PersonalFolderSelectMessage), (info.Title, info.Message));
            info.Answer("OK");
            // The switching toast names the folder chosen without asking, since this account has
            // only one.
            Assert.Contains(string.Format(Translations.ViewModel_Switching_Toast_Message, "Personal Folder (one)"), Toast.Shown);
            Assert.IsType<UploadPage>(Shown);
            Assert.True(((UploadPageViewModel)Shown.BindingContext).ConnectedToAeros);
            // The first drawer entry is the account, a space and a newline, then the organization
            // in parentheses.
            Assert.Equal("one@x.c \n(Personal Folder (one))", DrawerEntries()[0]);
            Assert.Contains(Translations.DrawerMenu_SignOutaeROS, DrawerEntries());
        }

        [Fact]
        public void WithoutSecureStorageThePasswordIsNotKeptInTheSettings()
        {
            // The previous content of the secure storage file is kept, and the file is then
            // overwritten with text that makes secure storage unavailable.
            var secure = Path.Combine(app.DataFolder, "securestorage.json");
            var kept = File.Exists(secure) ? File.ReadAllText(secure) : null;
            File.WriteAllText(secure, "unavailable");
            try
            {
                SignedIn("one@x.c");
                // The password must not fall back into the plain preferences file.
                Assert.DoesNotContain(AerosServer.Password, File.ReadAllText(Path.Combine(app.DataFolder, "preferences.json")));
            }
            finally
            {
                File.Delete(secure);
                if (kept != null)
                {
                    File.WriteAllText(secure, kept);
                }
                // Removes any password setting the sign-in may have left, so later tests start
                // without it.
                App.AppSettings.Remove(DefaultValues.AerosLinkSettingsPassword);
            }
        }

        [Theory]
        [InlineData("", AerosServer.Password, "ViewModel_Login_UsernameRequired")]
        [InlineData("one@x.c", "", "ViewModel_Login_PasswordRequired")]
        public void SigningInWithAnEmptyFieldSaysWhich(string email, string password, string toast)
        {
            SignIn(email, password);
            // The cases name a resource, and the expected toast text is looked up from it here.
            WaitFor(() => Toast.Shown.Contains(Translations.ResourceManager.GetString(toast)), toast);
            Assert.False(App.AerosLinkAccountService.IsSignedIn);
        }

        [Theory]
        [InlineData("Wrong-pass9", NetworkAccess.Internet, "InvalidLogin", "Text_Error")]
        [InlineData(AerosServer.Password, NetworkAccess.None, "AerosClient_CheckConnectivity_Message", "AerosClient_NoConnectivity_Title")]
        public void SigningInThatFailsSaysWhy(string password, NetworkAccess network, string message, string title)
        {
            // With network access set to None, the expected dialog is the connectivity one instead
            // of the invalid-login one.
            OnMainThread(() => Connectivity.SetNetworkAccess(network));
            SignIn("one@x.c", password);
            var dialog = WaitForDialog();
            Assert.Equal((Translations.ResourceManager.GetString(title), Translations.ResourceManager.GetString(message)), (dialog.Title, dialog.Message));
            Assert.False(App.AerosLinkAccountService.IsSignedIn);
        }

        [Fact]
        public void AFailedSignInLogsItsException()
        {
            SignIn("one@x.c", "Wrong-pass9");
            WaitForDialog();
            var log = Path.Combine(app.DataFolder, "Logs", "FlexApp.Log");
            // The app's log must record the exception type together with the failed POST to this
            // server's auth/login path.
            WaitFor(() => File.ReadAllText(log).Contains($"LANLADORApiRequestFailedException: POST {server.Url}auth/login failed."), "the exception in the log");
        }

        [Fact]
        public void AnAccountWithTwoOrganizationsPicksOneOnTheirPage()
        {
            SignIn("two@x.c");
            WaitFor(() => Shown is SelectOrganizationPage, "the organization page");
            // The information dialog is shown over the organization page and is dismissed before
            // the list is used.
            WaitForDialog().Answer("OK");
            var page = (SelectOrganizationPageViewModel)Shown.BindingContext;
            // Waits until both seeded organizations have loaded.
            WaitFor(() => page.Organizations.Count == 2, "two organizations");
            var team = page.Organizations.First(row => row.Org.Name == "Team");
            // The row's tap command runs on the main thread with the row itself as its parameter.
            OnMainThread(() => team.OnTap.Execute(team));
            var info = WaitForDialog();
            Assert.Equal(Translations.SharedFolderSelectMessage, info.Message);
            info.Answer("OK");
            WaitFor(() => Shown is UploadPage, "the dashboard");
            Assert.Contains(string.Format(Translations.ViewModel_Switching_Toast_Message, "Team"), Toast.Shown);
            Assert.Equal("two@x.c \n(Team)", DrawerEntries()[0]);
            // The stored selection is the seeded organization id, not its display name.
            Assert.Equal("team", App.AppSettings.SelectedOrganizationId);
        }

        [Fact]
        public void SigningUpAddsTheAccount()
        {
            // The sign-up page is reached through the sign-in page's SignUpCommand.
            var page = Open<SignUpPageViewModel>(Translations.DrawerMenu_SigninaeROS, "SignUpCommand");
            Enter(page, ("Email", "new@x.c"), ("FirstName", "N"), ("LastName", "W"), ("Password", AerosServer.Password));
            Tap(page, "SignUpCommand");
            // Registration returns to the sign-in page with a completion toast.
            WaitFor(() => Shown is SignInPage, "the sign-in page again");
            Assert.Contains(Translations.WebDav_SignUp_Complete_Registration, Toast.Shown);
            BackToDashboard();
            SignedIn("new@x.c");
            // The new account has no seeded organizations, yet it is expected to show a personal
            // folder.
            Assert.Equal("new@x.c \n(Personal Folder)", DrawerEntries()[0]);
        }

        [Fact]
        public void SigningUpWithAKnownEmailSaysItExists()
        {
            var page = Open<SignUpPageViewModel>(Translations.DrawerMenu_SigninaeROS, "SignUpCommand");
            Enter(page, ("Email", "one@x.c"), ("FirstName", "N"), ("LastName", "W"), ("Password", AerosServer.Password));
            Tap(page, "SignUpCommand");
            // An email that is already seeded gets the account-exists message instead of a new
            // account.
            Assert.Equal(Translations.AccountAlreadyExistsError, WaitForDialog().Message);
        }

        [Theory]
        [InlineData("one@x.c", "PasswordResetSent")]
        [InlineData("nobody@x.c", "PasswordResetFailed")]
        public void APasswordResetIsAskedFor(string email, string toast)
        {
            var page = Open<ForgotPasswordPageViewModel>(Translations.DrawerMenu_SigninaeROS, "ForgotPasswordCommand");
            Enter(page, ("EmailAddress", email));
            Tap(page, "ForgotPasswordCommand");
            WaitFor(() => Toast.Shown.Contains(Translations.ResourceManager.GetString(toast)), toast);
            // The sending toast must be the first one recorded, which relies on the constructor
            // clearing the toasts.
            Assert.Equal(Translations.SendingRequest, Toast.Shown[0]);
        }

        /// <summary>
        /// One case per outcome: an account with no organizations, an admin, a member of a shared
        /// team, and a wrong password.
        /// </summary>
        [Theory]
        [InlineData("gone@x.c", AerosServer.Password, "AccountDeleteSent")]
        [InlineData("admin@x.c", AerosServer.Password, "AccountDeleteFailedCannotBeAdmin")]
        [InlineData("two@x.c", AerosServer.Password, "AccountDeleteFailedMustLeaveOrgsFirst")]
        [InlineData("one@x.c", "Wrong-pass9", "AccountDeleteFailed")]
        public void DeletingTheAccountSaysHowItWent(string email, string password, string toast)
        {
            var page = Open<DeleteAccountPageViewModel>(Translations.DrawerMenu_SigninaeROS, "DeleteAccountCommand");
            Enter(page, ("EmailAddress", email), ("Password", password));
            Tap(page, "DeleteAccountCommand");
            WaitFor(() => Toast.Shown.Contains(Translations.ResourceManager.GetString(toast)), toast);
            // Every outcome, success or failure, must end with no stored token.
            WaitFor(() => App.AppSettings.AuthenticationToken == "", "the sign-out");
        }

        [Fact]
        public void SigningOutAsksThenForgetsTheSession()
        {
            SignedIn("one@x.c");
            Drawer(Translations.DrawerMenu_SignOutaeROS);
            var confirm = WaitForDialog();
            Assert.Equal(Translations.ConfirmSignOut, confirm.Message);
            confirm.Answer(Translations.Text_Yes);
            // After confirming, the drawer offers sign-in again, the dashboard reports no
            // connection and the stored token is empty.
            WaitFor(() => DrawerEntries().Contains(Translations.DrawerMenu_SigninaeROS), "the sign-in entry");
            Assert.False(((UploadPageViewModel)Shown.BindingContext).ConnectedToAeros);
            Assert.Equal("", App.AppSettings.AuthenticationToken);
        }

        /// <summary>
        /// The app is started again as another process on a copy of what it stored, with the token's expiry
        /// moved into the past: its signature then no longer holds, so the drive answers only after a new sign-in.
        /// </summary>
        [Fact]
        public void ARestartKeepsTheSessionAndRenewsAnExpiredToken()
        {
            SignedIn("one@x.c");
            var data = Directory.CreateTempSubdirectory("restart").FullName;
            // Secure storage is copied as it is, while the preferences are copied below with the
            // token replaced.
            File.Copy(Path.Combine(app.DataFolder, "securestorage.json"), Path.Combine(data, "securestorage.json"));
            // A JWT has three dot-separated parts (header, claims, signature), and only the middle
            // part is rewritten.
            var token = App.AppSettings.AuthenticationToken.Split('.');
            var claims = JObject.Parse(Base64UrlEncoder.Decode(token[1]));
            // exp is set to one minute ago, in Unix seconds.
            claims["exp"] = DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds();
            var expired = $"{token[0]}.{Base64UrlEncoder.Encode(claims.ToString(Formatting.None))}.{token[2]}";
            var preferences = Path.Combine(data, "preferences.json");
            // The token is swapped by plain text replacement in the copied preferences, so it must
            // appear there exactly as read.
            File.WriteAllText(preferences, File.ReadAllText(Path.Combine(app.DataFolder, "preferences.json")).Replace(string.Join(".", token), expired));
            // Request counts before the restart; the test waits for both to grow, which proves a
            // new sign-in and a new folder listing.
            var logins = server.Log.Count(line => line == "POST /auth/login 200");
            var folders = server.Log.Count(line => line == "GET /drive/api/userFolders 200");
            var start = HostStart(data);
            using (var process = Process.Start(start))
            {
                // Skips the host's output up to the line starting with Commands:, then reads the
                // rest asynchronously so the output keeps being consumed.
                while (!process.StandardOutput.ReadLine().StartsWith("Commands:"))
                {
                }
                _ = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.WriteLine("drawer " + Translations.OrganizationPage_Done);
                WaitFor(() => server.Log.Count(line => line == "POST /auth/login 200") > logins && server.Log.Count(line => line == "GET /drive/api/userFolders 200") > folders, "a new sign-in and the organizations");
                process.StandardInput.WriteLine("quit");
                Assert.True(process.WaitForExit(30000));
            }
            // The renewed preferences must hold a different token that expires in the future, with
            // the same folder still selected.
            var renewed = JObject.Parse(File.ReadAllText(preferences));
            Assert.NotEqual(expired, (string)renewed["AuthenticationToken"]);
            Assert.True(new AerosLinkAccount((string)renewed["AuthenticationToken"]).ExpirationTime > DateTime.UtcNow);
            Assert.Equal("Personal Folder (one)", (string)renewed["SelectedOrganizationName"]);
            Directory.Delete(data, true);
        }

        [Fact]
        public void TheHiddenServerSwitchSignsOutAndMovesTheCalls()
        {
            SignedIn("one@x.c");
            Drawer("About");
            WaitFor(() => Shown is AboutPage, "the about page");
            var page = (AboutPageViewModel)Shown.BindingContext;
            // Six taps reveal the address selector on the about page.
            for (var tap = 0; tap < 6; tap++)
            {
                Tap(page, "EnableAerosAddressEdits");
            }
            Assert.True(page.AerosLinkSelectorVisible);
            // Choosing Other opens a prompt for a custom address.
            OnMainThread(() => page.SelectedAddress = "Other");
            WaitFor(() => Shown is GatherThroughPopupOkCancelPopup, "the address prompt");
            var prompt = (GatherThroughPopupOkCancelPopupViewModel)Shown.BindingContext;
            // Another free port, where the test starts no server.
            var other = $"http://127.0.0.1:{FreePort()}/";
            Enter(prompt, ("EnteredText", other));
            Tap(prompt, "OkTapped");
            var dialog = WaitForDialog();
            // The switch has already signed out while the dialog is open, and the message names
            // the old address.
            Assert.False(App.AerosLinkAccountService.IsSignedIn);
            Assert.Equal(Translations.SettingsPage_SwitchUrlMessage + server.Url, dialog.Message);
            dialog.Answer("OK");
            WaitFor(() => App.AppSettings.AerosBaseUrl == other, "the new address");
            BackToDashboard();
            var logins = server.Log.Count(line => line.StartsWith("POST /auth/login"));
            SignIn("one@x.c");
            Assert.Equal(Translations.InvalidLogin, WaitForDialog().Message);
            // The old server's login count must not change, so the sign-in went to the new address
            // and failed there.
            Assert.Equal(logins, server.Log.Count(line => line.StartsWith("POST /auth/login")));
        }

        [Fact]
        public void TheVersionCheckAsksTheServer()
        {
            // This app's version is accepted, while another app name is refused.
            Assert.True(App.Ioc.GetInstance<IAerosLinkVersionService>().IsAppVersionValid().Result);
            Assert.False(App.Ioc.GetInstance<IAerosLinkAuthClient>().CheckVersionValidity("other_app", App.AppSettings.VersionNumber).Result);
            // The refusal reaches the server, which answers it with 426, Upgrade Required.
            Assert.Contains(server.Log, line => line == "POST /auth/version 426");
        }
    }
}
