/*
 * Exercises marking trace files for upload, the nested upload queue pages, and uploads to an
 * AerosServer. Each test starts with two traces under Offloaded/JobA/Route1 in the app's data
 * folder, and the app points at the server's Url. Dispose puts the shared app back: it signs out,
 * returns to the dashboard and unmarks every item. It also recreates an empty Offloaded folder,
 * restores the Prod URL and the auto-delete, auto-upload and counter settings, and reruns the
 * dashboard's OnAppearing. Uploaded files are checked on disk under server.Drive, inside the p1
 * folder of the organization that SignIn selects. UI commands run through OnMainThread or Tap, and
 * asynchronous effects are awaited with WaitFor.
 */
using System.IO;
using System.Linq;
using LANLADOR.AppKit.aeRosLink.Clients;
using LANLADOR.AppKit.BraviLin.Devices;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.FilesBranch;
using LANLADOR.ConduitApp.Pages.ProjectsBranch;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.FilesBranch;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.ProjectsBranch;
using Xamarin.Essentials;
using Xunit;
using App = global::ConduitApp.App;
using static ConduitApp.Tests.AppFixture;

namespace ConduitApp.Tests
{
    /// <summary>
    /// IClassFixture shares one AerosServer among this class's tests, while AppFixture comes from
    /// the "App" collection.
    /// </summary>
    [Collection("App")]
    public class UploadTests : IClassFixture<AerosServer>, System.IDisposable
    {
        private readonly AerosServer server;
        private readonly string offloaded;

        public UploadTests(AppFixture app, AerosServer server)
        {
            this.server = server;
            app.AgreeToTerms();
            // The app must point at this server before any test signs in.
            App.AppSettings.AerosBaseUrl = server.Url;
            offloaded = Path.Combine(app.DataFolder, "Offloaded");
            // JobA/Route1 holds two traces whose content is the text "trace", which the upload
            // test later compares on the server side.
            Directory.CreateDirectory(Path.Combine(offloaded, "JobA", "Route1"));
            File.WriteAllText(Path.Combine(offloaded, "JobA", "Route1", "trace1.sor"), "trace");
            File.WriteAllText(Path.Combine(offloaded, "JobA", "Route1", "trace2.sor"), "trace");
        }

        public void Dispose()
        {
            // Network access is restored first, in case a test left it off.
            OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
            // Dispose is synchronous, so the sign-out task is waited on here.
            App.AerosLinkAccountService.SignOut().Wait();
            BackToDashboard();
            // Every item is unmarked while its files still exist, so the next test starts with an
            // empty queue.
            foreach (var item in App.FileService.GetAllItems())
            {
                App.AerosLinkFileService.UnMarkItemForUpload(item);
            }
            // Deleting and recreating the folder drops any jobs or traces a test added.
            Directory.Delete(offloaded, true);
            Directory.CreateDirectory(offloaded);
            App.AppSettings.AerosBaseUrl = DefaultValues.AerosLinkBaseUrls["Prod"];
            App.AppSettings.AutoDeleteTraces = false;
            App.AppSettings.AutoUploadTraces = false;
            App.AppSettings.AerosSyncedCounter = 0;
            // After the settings are reset, the dashboard view model's OnAppearing is run on the
            // main thread.
            OnMainThread(((UploadPageViewModel)Shown.BindingContext).OnAppearing);
        }

        [Fact]
        public void SwipingSyncMarksAndUnmarksAFileWhileSignedOutTheQueueWaits()
        {
            var trace = OpenLocalFiles("JobA", "Route1").Items.OfType<ItemListViewItemViewModel>().First();
            // The first tap marks the trace and the queue shows "1"; nothing uploads, because the
            // test never signs in.
            OnMainThread(() => trace.SyncFileTapped.Execute(null));
            Assert.True(trace.Syncing);
            BackToDashboard();
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            Assert.Equal("1", dashboard.CurrentlyInQueue);

            // The list is opened again and the row fetched anew before the second tap, which
            // unmarks it and brings the queue back to "0".
            trace = OpenLocalFiles("JobA", "Route1").Items.OfType<ItemListViewItemViewModel>().First();
            OnMainThread(() => trace.SyncFileTapped.Execute(null));
            Assert.False(trace.Syncing);
            BackToDashboard();
            Assert.Equal("0", dashboard.CurrentlyInQueue);
        }

        [Fact]
        public void MarkedFilesUploadOnceSignedInAndAClashGoesToTheUsersFolder()
        {
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            var trace = Path.Combine(offloaded, "JobA", "Route1", "trace1.sor");
            // The file is marked before sign-in, and the network is off while signing in; once it
            // is restored, the queue must drain to zero.
            App.AerosLinkFileService.MarkFileForUpload(trace);
            OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
            SignIn();
            OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
            WaitFor(() => App.AerosLinkFileService.NumberOfFilesToTransfer == 0, "the upload");
            // The server stores the upload under p1 followed by the local job and route folders.
            Assert.Equal("trace", File.ReadAllText(Path.Combine(server.Drive, "p1", "JobA", "Route1", "trace1.sor")));
            WaitFor(() => dashboard.NumberOfFilesSyncedToAeros == 1 && dashboard.CurrentlyInQueue == "0", "the dashboard counts");
            // The second round must not start until the first has ended.
            WaitFor(() => !App.AerosLinkFileService.CurrentlyUploading, "the first round to end");

            // A second upload of the same file clashes with the stored copy. It lands in a
            // subfolder named from the user's e-mail with "(1)", and with AutoDeleteTraces on the
            // local file is removed. The synced counter reaches 2.
            App.AppSettings.AutoDeleteTraces = true;
            App.AerosLinkFileService.MarkFileForUpload(trace);
            WaitFor(() => File.Exists(Path.Combine(server.Drive, "p1", "JobA", "Route1", "one@x.c(1)", "trace1.sor")), "the second copy");
            WaitFor(() => !File.Exists(trace), "the local file to go");
            Assert.Equal(2, App.AppSettings.AerosSyncedCounter);
        }

        [Fact]
        public void TheQueuePageListsTheMarkedFilesAndCancelsThem()
        {
            foreach (var item in App.FileService.GetAllItems())
            {
                // This marks both Route1 traces, so JobA shows "2" in the queue.
                App.AerosLinkFileService.MarkItemForUpload(item);
            }
            // Tap runs the named command on the given binding context.
            Tap(Shown.BindingContext, "QueueTapped");
            WaitFor(() => Shown is InQueuePage, "the queue");
            var queue = (InQueuePageViewModel)Shown.BindingContext;
            Assert.Equal(Translations.FilesUploading, queue.Title);
            var job = (FolderListViewItemViewModel)queue.Items.Single();
            Assert.Equal("2", job.NumberOfMarkedItemsString);
            OnMainThread(() => job.OnTap.Execute(job));
            // Tapping the job opens another InQueuePage, which is told apart from the root queue
            // by its different binding context.
            WaitFor(() => Shown.BindingContext != queue && Shown is InQueuePage, "the JobA queue");
            // The page's binding context is read again so the tap goes to the single Route1 folder
            // inside JobA.
            OnMainThread(() => ((FolderListViewItemViewModel)((InQueuePageViewModel)Shown.BindingContext).Items.Single()).OnTap.Execute(((InQueuePageViewModel)Shown.BindingContext).Items.Single()));
            WaitFor(() => ((InQueuePageViewModel)Shown.BindingContext).Items.Count == 2, "the Route1 queue");
            var route = (InQueuePageViewModel)Shown.BindingContext;

            // The sync toggle on a queued file unmarks it and removes it from the list, taking the
            // count from 2 to 1.
            OnMainThread(() => ((ItemListViewItemViewModel)route.Items[0]).SyncFileTapped.Execute(null));
            WaitFor(() => route.Items.Count == 1, "one file cancelled");
            // A long press selects the remaining row, and SyncAllTapped then cancels the
            // selection, leaving the list empty.
            OnMainThread(() => ((ItemListViewItemViewModel)route.Items[0]).LongPressed.Execute(null));
            Tap(route, "SyncAllTapped");
            WaitFor(() => route.Items.Count == 0 && route.NoFilesOnDevice, "the queue to empty");
            Assert.Equal(0, App.AerosLinkFileService.NumberOfFilesToTransfer);
        }

        [Fact]
        public void CancelAllUnmarksEverySelectedEntryAndShowsTheTitleAgain()
        {
            // With JobB and a root-level trace4 added, four files are marked: two in JobA, one in
            // JobB and one at the root.
            Directory.CreateDirectory(Path.Combine(offloaded, "JobB"));
            File.WriteAllText(Path.Combine(offloaded, "JobB", "trace3.sor"), "trace");
            File.WriteAllText(Path.Combine(offloaded, "trace4.sor"), "trace");
            foreach (var item in App.FileService.GetAllItems())
            {
                App.AerosLinkFileService.MarkItemForUpload(item);
            }
            Tap(Shown.BindingContext, "QueueTapped");
            WaitFor(() => Shown is InQueuePage, "the queue");
            var queue = (InQueuePageViewModel)Shown.BindingContext;
            // Root entries are keyed by name, and trace4 appears without its .sor extension.
            var entries = queue.Items.OfType<FileListViewItemViewModel>().ToDictionary(entry => entry.Name);
            OnMainThread(() => entries["JobA"].LongPressed.Execute(null));
            OnMainThread(() => entries["JobB"].OnTap.Execute(entries["JobB"]));
            OnMainThread(() => entries["trace4"].OnTap.Execute(entries["trace4"]));
            // The title counts selected files rather than entries: three entries cover 2 + 1 + 1 =
            // 4 files.
            Assert.Equal($"{Translations.ItemsSeleted}:4", queue.Title);

            // Cancel-all must take effect at once, since the assertions follow without WaitFor.
            Tap(queue, "SyncAllTapped");

            Assert.True(queue.NoFilesOnDevice);
            Assert.Equal(0, App.AerosLinkFileService.NumberOfFilesToTransfer);
            Assert.Equal(Translations.FilesUploading, queue.Title);
        }

        [Fact]
        public void AnUploadThatCannotReachTheServerEndsTheSyncingIndicator()
        {
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            // The server is disposed after SignIn, so the upload targets a URL that no longer
            // answers.
            using (var gone = new AerosServer())
            {
                App.AppSettings.AerosBaseUrl = gone.Url;
                SignIn();
            }
            App.AerosLinkFileService.MarkFileForUpload(Path.Combine(offloaded, "JobA", "Route1", "trace1.sor"));
            // The failed round must end with the syncing indicator off and the file still queued.
            WaitFor(() => !App.AerosLinkFileService.CurrentlyUploading, "the round to stop");
            Assert.False(dashboard.SyncingToAeros);
            Assert.Equal(1, App.AerosLinkFileService.NumberOfFilesToTransfer);
        }

        [Fact]
        public void TheDriveListingWalksASubfolderNamedLikePartOfItsPath()
        {
            // The subfolder Wa is named like the start of its parent Walk, and the listing of
            // p1/Walk/ must still include the nested trace.
            Directory.CreateDirectory(Path.Combine(server.Drive, "p1", "Walk", "Wa"));
            File.WriteAllText(Path.Combine(server.Drive, "p1", "Walk", "Wa", "trace.sor"), "trace");
            SignIn();
            var client = new LANLADORWebDavClient();
            // A separate WebDAV client uses the drive base URL and the token stored by sign-in.
            client.Init(App.AppSettings.AerosLinkDriveBaseUrl, App.AppSettings.AuthenticationToken);
            var resources = client.GetResources(App.AppSettings.AerosLinkDriveBaseUrl + "p1/Walk/").Result;
            Assert.Contains("/drive/p1/Walk/Wa/trace.sor", resources.Select(resource => resource.Uri));
        }

        [Fact]
        public void SyncAllMarksTheSelectionAndShowsTheTitleAgain()
        {
            var list = OpenLocalFiles("JobA", "Route1");
            var rows = list.Items.Cast<ItemListViewItemViewModel>().ToList();
            // Row 0 is selected by a long press and row 1 by a tap. SyncAllTapped marks both, so 2
            // files are queued and the title returns to "Route1".
            OnMainThread(() => rows[0].LongPressed.Execute(null));
            OnMainThread(() => rows[1].OnTap.Execute(rows[1]));
            Tap(list, "SyncAllTapped");
            Assert.Equal(("Route1", 2), (list.Title, App.AerosLinkFileService.NumberOfFilesToTransfer));
        }

        [Fact]
        public void SyncingAndCancellingAFolderReachFilesAtEveryDepth()
        {
            // A third trace one level deeper means syncing JobA must mark 3 files: two in Route1
            // and one in Fiber1.
            Directory.CreateDirectory(Path.Combine(offloaded, "JobA", "Route1", "Fiber1"));
            File.WriteAllText(Path.Combine(offloaded, "JobA", "Route1", "Fiber1", "trace3.sor"), "trace");
            var job = (FolderListViewItemViewModel)OpenLocalFiles().Items.Single();
            OnMainThread(() => job.SyncFileTapped.Execute(null));
            Assert.Equal(3, App.AerosLinkFileService.NumberOfFilesToTransfer);
            BackToDashboard();
            Tap(Shown.BindingContext, "QueueTapped");
            WaitFor(() => Shown is InQueuePage, "the queue");
            var queue = (InQueuePageViewModel)Shown.BindingContext;
            // Tapping sync on JobA in the queue cancels all three at once.
            OnMainThread(() => ((FolderListViewItemViewModel)queue.Items.Single()).SyncFileTapped.Execute(null));
            Assert.True(queue.NoFilesOnDevice);
            Assert.Equal(0, App.AerosLinkFileService.NumberOfFilesToTransfer);
        }

        [Fact]
        public void ATraceOffloadedIntoTheShownQueueFolderIsListed()
        {
            // With auto-upload on and one file queued while signed out, the queue page stays open
            // on the root listing.
            App.AppSettings.AutoUploadTraces = true;
            App.AerosLinkFileService.MarkFileForUpload(Path.Combine(offloaded, "JobA", "Route1", "trace1.sor"));
            Tap(Shown.BindingContext, "QueueTapped");
            WaitFor(() => Shown is InQueuePage, "the queue");
            var queue = (InQueuePageViewModel)Shown.BindingContext;
            var file = App.FileSaveInterface.Save("trace5.sor", new byte[] { 1 });
            // An offload message with empty Job and Route must add trace5 to the queue page
            // already shown.
            App.Messenger.Send(new FileOffloadedMessage { DeviceOffloading = new FlexScan(new BluetoothDevice { Name = "FS300-1234", Address = "00:11:22:33:44:01" }), FileName = "trace5.sor", FullFilePath = file, Job = "", Route = "" });
            WaitFor(() => queue.Items.OfType<ItemListViewItemViewModel>().Any(row => row.Name == "trace5"), "the offloaded trace");
        }

        private static void SignIn()
        {
            // Signing in selects organization p1, whose folder under server.Drive receives the
            // uploads.
            Assert.True(App.AerosLinkAccountService.SignIn("one@x.c", AerosServer.Password).Result);
            Assert.True(App.AerosLinkAccountService.SelectOrganization("p1").Result);
        }
    }
}
