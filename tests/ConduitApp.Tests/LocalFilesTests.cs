/*
 * Drives the Local Files branch of the running app end to end. Each test writes files straight
 * into the app's Offloaded folder, opens the list through the AppFixture helpers, taps rows and
 * icons on the main thread, and waits for the page, toast or share request that results. Put and
 * PutInspection build the files on disk, and OpenLocalFiles and OpenItem navigate to them. Dispose
 * returns to the dashboard and deletes every folder under Offloaded, so the next test starts from
 * an empty tree.
 */
using System.IO;
using System.Linq;
using System.Text;
using LANLADOR.AppKit.BraviLin.Devices;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Pages.FilesBranch;
using LANLADOR.ConduitApp.Pages.ProjectsBranch;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.FilesBranch;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.ProjectsBranch;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;
using static ConduitApp.Tests.AppFixture;

namespace ConduitApp.Tests
{
    /// <summary>
    /// The App collection makes these tests run one after another and share one AppFixture with the
    /// other classes in that collection, so each test must leave the app as it found it.
    /// </summary>
    [Collection("App")]
    public class LocalFilesTests : System.IDisposable
    {
        /// <summary>
        /// Full path of the Offloaded folder under the app's data folder. Every Put path and the
        /// clean-up are relative to it.
        /// </summary>
        private readonly string offloaded;

        /// <summary>
        /// xUnit builds a new instance for each test, so the terms are agreed to before every test.
        /// </summary>
        public LocalFilesTests(AppFixture app)
        {
            app.AgreeToTerms();
            offloaded = Path.Combine(app.DataFolder, "Offloaded");
        }

        /// <summary>
        /// Runs after every test, pass or fail. Only sub-folders are deleted recursively; a file
        /// placed directly in Offloaded would be left in place.
        /// </summary>
        public void Dispose()
        {
            BackToDashboard();
            foreach (var folder in Directory.GetDirectories(offloaded))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BrowsingShowsFoldersWithTheirCountsThenTheFiles()
        {
            // With Offloaded still empty, the first open must report that there are no files on
            // the device.
            var list = OpenLocalFiles();
            Assert.True(list.NoFilesOnDevice);
            BackToDashboard();

            Put("JobA/Route1/trace1.sor", new byte[] { 1 });
            // The list is reopened after Put so that it reads the new file.
            list = OpenLocalFiles();
            var job = Assert.IsType<FolderListViewItemViewModel>(Assert.Single(list.Items));
            Assert.Equal(("JobA", "1"), (job.Name, job.ItemsCountLabel));
            OnMainThread(() => job.OnTap.Execute(job));
            // The JobA page has the same page type as the root list, so the wait also requires a
            // binding context other than the root's.
            WaitFor(() => Shown.BindingContext != list && Shown is LocalFilesListPage, "the JobA page");
            var route = Assert.Single(((LocalFilesListPageViewModel)Shown.BindingContext).Items);
            OnMainThread(() => route.OnTap.Execute(route));
            // The wait accepts the title from either the page or its view model.
            WaitFor(() => Shown.Title == "Route1" || ((LocalFilesListPageViewModel)Shown.BindingContext).Title == "Route1", "the Route1 page");
            // The row name drops the extension: trace1.sor is listed as trace1.
            Assert.Equal("trace1", Assert.IsType<ItemListViewItemViewModel>(Assert.Single(((LocalFilesListPageViewModel)Shown.BindingContext).Items)).Name);
        }

        /// <summary>
        /// The two cases put the inspection in a cable sub-folder and directly in the project
        /// folder. The Project label must read SiteA1 both times.
        /// </summary>
        [Theory]
        [InlineData("SiteA1/A_B_C1")]
        [InlineData("SiteA1")]
        public void AnInspectionShowsItsResult(string folder)
        {
            PutInspection(folder + "/A-B-C1_001_2_P", 'P');
            // Splitting the folder on '/' turns it into the path segments that OpenItem walks, one
            // list page per segment.
            var inspection = OpenItem(folder.Split('/'));
            OnMainThread(() => inspection.OnTap.Execute(inspection));
            WaitFor(() => Shown is InspectionViewPage, "the inspection page");
            var result = (InspectionViewPageViewModel)Shown.BindingContext;
            Assert.Equal($"{Translations.Results}: {Translations.Pass}", result.Results);
            Assert.Equal($"{Translations.Project}: SiteA1", result.Project);
        }

        [Fact]
        public void IconsOpenTheViewers()
        {
            // Jpeg produces a real image. The PDF is only its header bytes, which is enough for
            // the viewer page to open.
            Put("Job/fiber.jpg", Jpeg());
            Put("Job/guide.pdf", Encoding.ASCII.GetBytes("%PDF-1.4"));
            var list = OpenLocalFiles("Job");
            // Each tuple pairs a row name with the page type its icon must open.
            foreach (var (row, viewer) in new[] { ("fiber", typeof(ImageViewPage)), ("guide", typeof(LocalPDFViewerPage)) })
            {
                var item = list.Items.OfType<ItemListViewItemViewModel>().Single(i => i.Name == row);
                OnMainThread(() => item.IconTapped.Execute(null));
                WaitFor(() => Shown.GetType() == viewer, viewer.Name);
                // Two pops are sent: one on the main page's navigation and one on the flyout's
                // Detail navigation. The loop then waits until the list's own view model is shown
                // again, before it taps the next icon.
                OnMainThread(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync());
                OnMainThread(() => ((Xamarin.Forms.FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail.Navigation.PopAsync());
                WaitFor(() => Shown.BindingContext == list, "the list again");
            }
        }

        [Fact]
        public void AnImageOpenedByItsFileNameOffersSharing()
        {
            Put("Job/fiber.jpg", Jpeg());
            var item = OpenLocalFiles("Job").Items.OfType<ItemListViewItemViewModel>().Single();
            OnMainThread(() => item.IconTapped.Execute(null));
            WaitFor(() => Shown is ImageViewPage, "the image");
            var image = (LANLADOR.ConduitApp.ViewModels.PopupViewModels.ImageViewPageViewModel)Shown.BindingContext;
            Assert.True(image.ShareVisible);
            OnMainThread(() => image.ShareTapped.Execute(null));
            // The request must point at the file's path inside Offloaded.
            WaitFor(() => (Share.LastRequest as ShareFileRequest)?.File.FullPath == Path.Combine(offloaded, "Job", "fiber.jpg"), "the image's share");
        }

        [Fact]
        public void ARemotePdfShowsTheCachedCopyElseSaysThereIsNone()
        {
            // With no network the app cannot download the PDF, so only a cached copy can be shown.
            OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
            try
            {
                // Toasts shown before this test are skipped, so an older identical toast cannot
                // satisfy the wait.
                var toasts = Android.Widget.Toast.Shown.Count;
                OnMainThread(() => global::ConduitApp.App.NavigationService.DisplayRemotePDF("https://vendor.example/guide.pdf", "Guide.pdf"));
                WaitFor(() => Android.Widget.Toast.Shown.Skip(toasts).Contains(Translations.NoInternetDetectedAndNoCachedVersionCurrentlyAvailablePleaseTryAgainLater), "the no-copy toast");

                // The path "../CachedUserGuides" is resolved from Offloaded, so the copy lands in
                // a CachedUserGuides folder beside it in the data folder, where the second request
                // finds it.
                Put("../CachedUserGuides/Guide.pdf", Encoding.ASCII.GetBytes("%PDF-1.4"));
                OnMainThread(() => global::ConduitApp.App.NavigationService.DisplayRemotePDF("https://vendor.example/guide.pdf", "Guide.pdf"));
                WaitFor(() => Shown is LocalPDFViewerPage, "the cached guide");
            }
            finally
            {
                // The network is restored and the cached copy removed even when an assertion
                // fails, because later tests share the app.
                OnMainThread(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                File.Delete(Path.Combine(offloaded, "../CachedUserGuides/Guide.pdf"));
            }
        }

        [Fact]
        public void SharingMakesTheReportOrTheZips()
        {
            // An inspection with result 'F' inside Project/cable folders.
            PutInspection("SiteA1/A_B_C1/A-B-C1_001_2_F", 'F');
            var inspection = OpenItem("SiteA1", "A_B_C1");
            OnMainThread(() => inspection.ShareFileTapped.Execute(null));
            // Sharing one inspection produces a single Preview.jpg.
            WaitFor(() => SharedFiles().SequenceEqual(new[] { "Preview.jpg" }), "the preview report");
            // Preview.jpg must decode as a bitmap, not just exist.
            Assert.NotNull(SKBitmap.Decode(((ShareFileRequest)Share.LastRequest).File.FullPath));
            BackToDashboard();

            var site = OpenLocalFiles().Items.Single();
            OnMainThread(() => ((FolderListViewItemViewModel)site).ShareFileTapped.Execute(null));
            // Sharing a folder row zips it as "<folder>-Export.zip", here SiteA1-Export.zip.
            WaitFor(() => SharedFiles().SequenceEqual(new[] { "SiteA1-Export.zip" }), "the folder zip");

            var list = (LocalFilesListPageViewModel)Shown.BindingContext;
            // A long press enters selection mode with the pressed row selected, so the title
            // counts 1.
            OnMainThread(() => ((FolderListViewItemViewModel)site).LongPressed.Execute(null));
            Assert.Equal("Items selected: 1", list.Title);
            Tap(list, "ShareAllTapped");
            // ShareAllTapped zips the selection as Export.zip. Afterwards selection mode is left
            // and the title is back to the Local Files text.
            WaitFor(() => SharedFiles().SequenceEqual(new[] { "Export.zip" }), "the selection zip");
            Assert.Equal((false, Translations.LocalFiles), (list.InSelectionMode, list.Title));
        }

        [Fact]
        public void AnInspectionInAProjectFolderSharesItsReport()
        {
            PutInspection("SiteA1/A-B-C1_001_2_P", 'P');
            // The previous request is kept so that the wait can only be satisfied by a new share.
            var last = Share.LastRequest;
            var inspection = OpenItem("SiteA1");
            OnMainThread(() => inspection.ShareFileTapped.Execute(null));
            WaitFor(() => Share.LastRequest != last, "the share");
            Assert.Equal(new[] { "Preview.jpg" }, SharedFiles());
        }

        [Fact]
        public void SelectionModeCountsTheSelectionAndCancels()
        {
            Put("Job/a.sor", new byte[] { 1 });
            Put("Job/b.sor", new byte[] { 1 });
            var list = OpenLocalFiles("Job");
            var rows = list.Items.Cast<ItemListViewItemViewModel>().ToList();
            // The long press starts selection mode with rows[0]. The tap on rows[1] then selects
            // it instead of opening it, so the count reaches 2.
            OnMainThread(() => rows[0].LongPressed.Execute(null));
            OnMainThread(() => rows[1].OnTap.Execute(rows[1]));
            Assert.Equal("Items selected: 2", list.Title);
            // Cancel restores the folder title "Job" and clears both selections.
            Tap(list, "CancelTapped");
            Assert.Equal(("Job", false, false), (list.Title, list.InSelectionMode, rows.Any(r => r.Selected)));
        }

        [Fact]
        public void ATraceOffloadedIntoTheShownFolderIsListed()
        {
            Put("Job/Route/a.sor", new byte[] { 1 });
            var list = OpenLocalFiles("Job", "Route");
            // The file is saved through the app's own FileSaveInterface, and the message is sent
            // as if a device had offloaded it into Job/Route. The open list must pick it up
            // without being reopened.
            var file = global::ConduitApp.App.FileSaveInterface.Save("b.sor", new byte[] { 2 });
            global::ConduitApp.App.Messenger.Send(new FileOffloadedMessage { DeviceOffloading = new FlexScan(new BluetoothDevice { Name = "FS300-1234", Address = "00:11:22:33:44:01" }), FileName = "b.sor", FullFilePath = file, Job = "Job", Route = "Route" });
            WaitFor(() => list.Items.OfType<ItemListViewItemViewModel>().Any(row => row.Name == "b"), "the offloaded trace");
        }

        [Fact]
        public void DeletingAnInspectionRemovesBothFilesAndTheCount()
        {
            PutInspection("SiteA1/A_B_C1/A-B-C1_001_2_P", 'P');
            // At this point the dashboard is the shown page. Its OnAppearing is called by hand so
            // that it counts the inspection just written.
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            OnMainThread(dashboard.OnAppearing);
            // The .jpg and .gif pair counts as one item, so the count is "1", not "2".
            Assert.Equal("1", dashboard.CurrentlyOnDevice);
            var inspection = OpenItem("SiteA1", "A_B_C1");
            var list = (LocalFilesListPageViewModel)Shown.BindingContext;
            OnMainThread(() => inspection.DeleteFileTapped.Execute(null));
            // Deleting the row must remove both the .jpg and the .gif from disk.
            WaitFor(() => !Directory.EnumerateFiles(offloaded, "*", SearchOption.AllDirectories).Any(), "both files gone");
            WaitFor(() => list.Items.Count == 0, "the row to go");
            BackToDashboard();
            // The dashboard count drops to "0" once the dashboard is shown again.
            WaitFor(() => dashboard.CurrentlyOnDevice == "0", "the dashboard count");
        }

        /// <summary>
        /// Returns the file names of the last share request, single or multiple. With no request
        /// yet, the null falls through both branches and an empty array is returned. A request of
        /// any other type makes the cast throw.
        /// </summary>
        private static string[] SharedFiles()
        {
            var files = Share.LastRequest is ShareFileRequest one ? new[] { one.File } : ((ShareMultipleFilesRequest)Share.LastRequest)?.Files.ToArray();
            return files?.Select(file => Path.GetFileName(file.FullPath)).ToArray() ?? new string[0];
        }

        /// <summary>
        /// Creates any missing parent folders and overwrites an existing file at the same path.
        /// </summary>
        private void Put(string relativePath, byte[] data)
        {
            var path = Path.Combine(offloaded, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// A FOCIS inspection: a JPEG whose comment segment carries the result, and its GIF overlay.
        /// </summary>
        private void PutInspection(string relativePathWithoutExtension, char result)
        {
            // The result character appears twice in the record. This 26-character record gives a
            // segment length of 28 (0x00, 0x1C).
            var comment = Encoding.ASCII.GetBytes($"FOD,10,1,{result},A,S,0,0,0,3,0,{result}");
            var jpeg = Jpeg();
            // A JPEG comment segment is the marker FF FE followed by a big-endian two-byte length.
            // The length counts its own two bytes, hence the +2.
            var segment = new byte[] { 0xFF, 0xFE, (byte)((comment.Length + 2) >> 8), (byte)(comment.Length + 2) }.Concat(comment);
            // The segment is spliced in right after the two-byte start-of-image marker, ahead of
            // the rest of the encoded image.
            Put(relativePathWithoutExtension + ".jpg", jpeg.Take(2).Concat(segment).Concat(jpeg.Skip(2)).ToArray());
            // The GIF overlay gets the same base name, so the app treats the two files as one
            // inspection.
            Put(relativePathWithoutExtension + ".gif", System.Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7"));
        }

        /// <summary>
        /// Encodes an 8×8 grey bitmap as JPEG at quality 80, giving a small file that decodes as a
        /// real image.
        /// </summary>
        private static byte[] Jpeg()
        {
            using (var bitmap = new SKBitmap(8, 8))
            {
                bitmap.Erase(SKColors.Gray);
                return SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
            }
        }

        /// <summary>
        /// Walks the given folders and returns the only item row. Single throws if there are no
        /// item rows or more than one.
        /// </summary>
        private static ItemListViewItemViewModel OpenItem(params string[] folders)
        {
            return OpenLocalFiles(folders).Items.OfType<ItemListViewItemViewModel>().Single();
        }
    }
}
