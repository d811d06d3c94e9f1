/*
 * Plays instrument offloads into the app over a local TCP port, named by
 * CONDUITAPP_BLUETOOTH_PORT, using OBEX packets built by Push, Packet and Header. It then checks
 * where files land under Offloaded, the dashboard counts, upload marks, the inspection-naming
 * popup and the background cache. The constructor snapshots the naming settings by reflection and
 * captures the dashboard view model. Dispose brings the app back to the foreground, deletes
 * everything through the app's file service after unmarking each item for upload, and restores the
 * settings. It then re-sends the appearing events and waits until both dashboard counts read "0".
 * Some tests bypass the socket and send FileOffloadedMessage through App.Messenger directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Widget;
using LANLADOR.AppKit.BraviLin;
using LANLADOR.AppKit.BraviLin.Devices;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Interfaces;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core.Interfaces.AppSettings;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Droid.Services;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.ViewModels.PopupViewModels;
using Xunit;
using App = global::ConduitApp.App;
using static ConduitApp.Tests.AppFixture;

namespace ConduitApp.Tests
{
    [Collection("App")]
    public class OffloadTests : IDisposable
    {
        /// <summary>
        /// Each name must be a public property of AbstractAppSettings. Otherwise GetProperty
        /// returns null, and the constructor fails on GetValue.
        /// </summary>
        private static readonly string[] NamingSettings =
        {
            "UnamedSaveProject", "UnamedSaveEnd1", "UnamedSaveEnd2", "UnamedSaveCable", "UnamedSaveFiberNumber",
            "UnamedPairingMode", "UnamedPairing", "ShowPopupOnEachOffload", "UnamedCacheIndex", "AutoUploadTraces",
        };

        /// <summary>
        /// The result letter, P, sits at index 9 of "FOD,1,02,P,A".
        /// </summary>
        private static readonly byte[] Passed = Image("FOD,1,02,P,A");

        private readonly AppFixture app;
        private readonly Dictionary<string, object> settings;
        private readonly string offloaded;
        private readonly UploadPageViewModel dashboard;

        public OffloadTests(AppFixture app)
        {
            this.app = app;
            app.AgreeToTerms();
            // Keeps each setting's value from before the test, so Dispose and
            // NamingPopupRefusesBlankFields can compare against it.
            settings = NamingSettings.ToDictionary(name => name, name => typeof(AbstractAppSettings).GetProperty(name).GetValue(App.AppSettings));
            offloaded = Path.Combine(app.DataFolder, "Offloaded");
            // The dashboard must be the shown page at construction. All later count checks read
            // this same view model.
            dashboard = (UploadPageViewModel)Shown.BindingContext;
        }

        /// <summary>
        /// Leaves the app as the other tests expect it: in the foreground on the dashboard, Offloaded emptied
        /// through the app's own delete, the settings restored. The dashboard is then shown again as Android
        /// shows it on return (no renderer does that here), which refreshes its counts.
        /// </summary>
        public void Dispose()
        {
            // The background-cache tests pause the activity. Resuming here keeps the app in the
            // foreground for the next test.
            if (!App.AppIsInForeground)
            {
                OnMainThread(() => app.Activity.PerformResume());
            }
            BackToDashboard();
            // Each top-level folder in Offloaded is wrapped in a Folder by its name. Its items are
            // unmarked for upload before the folder is deleted, so the queue count can drop to
            // "0".
            foreach (var folder in Directory.GetDirectories(offloaded).Select(Path.GetFileName).Select(name => new Folder(name)))
            {
                App.FileService.GetAllItems(folder).ForEach(App.AerosLinkFileService.UnMarkItemForUpload);
                App.FileService.Delete(folder);
            }
            foreach (var setting in settings)
            {
                typeof(AbstractAppSettings).GetProperty(setting.Key).SetValue(App.AppSettings, setting.Value);
            }
            // The disappearing and then appearing events make the dashboard refresh its counts.
            OnMainThread(() =>
            {
                Shown.SendDisappearing();
                Shown.SendAppearing();
            });
            WaitFor(() => dashboard.CurrentlyOnDevice == "0" && dashboard.CurrentlyInQueue == "0", "the dashboard counts to drop");
        }

        [Fact]
        public void FlexScanTraceLandsInItsJobAndRoute()
        {
            // With auto-upload on, the landed trace must also be marked for upload and counted in
            // the queue.
            App.AppSettings.AutoUploadTraces = true;
            // A 0x90-byte (144) trace holding the bytes 0 to 143 in order, so any truncation or
            // reordering is detected.
            var trace = Enumerable.Range(0, 0x90).Select(i => (byte)i).ToArray();

            var replies = Push("FS300-1234", "00:11:22:33:44:01", ("JobA/Route1/trace(1).SOR", trace));

            // One reply per packet: CONNECT, the name PUT, the end-of-body PUT and DISCONNECT.
            Assert.Equal(new[] { "A0000710004000", "900003", "A00003", "A00003" }, replies);
            // The stored name differs from the pushed one: "trace(1).SOR" becomes "trace_1_.sor",
            // with parentheses replaced by underscores and the extension lower-cased.
            var file = Path.Combine(offloaded, "JobA", "Route1", "trace_1_.sor");
            WaitFor(() => dashboard.CurrentlyOnDevice == "1", "the local count");
            Assert.Equal(trace, File.ReadAllBytes(file));
            Assert.True(App.AerosLinkFileService.IsFileMarkedForUpload(file));
            Assert.Equal("1", dashboard.CurrentlyInQueue);
        }

        [Fact]
        public void SameNamedTracesAllLand()
        {
            // The three traces have different lengths (0x40, 0x50, 0x60), so each can be
            // identified by its size once on disk.
            var first = Enumerable.Repeat((byte)1, 0x40).ToArray();
            var second = Enumerable.Repeat((byte)2, 0x50).ToArray();
            var again = Enumerable.Repeat((byte)3, 0x60).ToArray();

            Push("FS300-1234", "00:11:22:33:44:01", ("JobA/Route1/t1.sor", first), ("JobA/Route2/t1.sor", second), ("JobA/Route1/t1.sor", again));

            WaitFor(() => dashboard.CurrentlyOnDevice == "3", "the three traces to be filed");
            Assert.Equal(second, File.ReadAllBytes(Path.Combine(offloaded, "JobA", "Route2", "t1.sor")));
            var route1 = Directory.GetFiles(Path.Combine(offloaded, "JobA", "Route1")).Select(File.ReadAllBytes);
            // Both Route1 traces are kept under distinct names. Ordering by length puts first
            // (0x40) before again (0x60).
            Assert.Equal(new[] { first, again }, route1.OrderBy(content => content.Length));
            // No t1 file may be left anywhere in the data folder outside Offloaded.
            Assert.DoesNotContain(Directory.GetFiles(app.DataFolder, "t1*", SearchOption.AllDirectories), file => !file.StartsWith(offloaded));
        }

        [Fact]
        public async Task OffloadsOfOneDeviceSentAtOnceAreAllFiled()
        {
            var names = new List<string>();
            // 50 rounds of 8 files gives the 400 that the dashboard must reach.
            for (var round = 0; round < 50; round++)
            {
                // Each round uses a new device object with a unique name but the same address.
                var device = new FlexScan(new BluetoothDevice { Name = $"FS300-{Guid.NewGuid():N}", Address = "00:11:22:33:44:09" });
                var files = Enumerable.Range(0, 8).Select(i => App.FileSaveInterface.Save($"r{round}t{i}.sor", Passed)).ToList();
                names.AddRange(files.Select(Path.GetFileName));
                // The Barrier holds all 8 tasks until every one has arrived, so the 8 messages for
                // one device are sent at the same moment.
                var start = new Barrier(files.Count);
                await Task.WhenAll(files.Select(file => Task.Run(() =>
                {
                    start.SignalAndWait();
                    App.Messenger.Send(new FileOffloadedMessage { DeviceOffloading = device, FileName = Path.GetFileName(file), FullFilePath = file, Job = "JobA", Route = "Route1" });
                })));
            }

            WaitFor(() => dashboard.CurrentlyOnDevice == "400", "every trace to be filed");
            Assert.All(names, name => Assert.True(File.Exists(Path.Combine(offloaded, "JobA", "Route1", name))));
        }

        [Theory]
        [InlineData("../unsafe.sor")]
        [InlineData("/tmp/unsafe.sor")]
        [InlineData("JobA/unsafe")]
        public void UnsafeNamesAreDropped(string name)
        {
            var replies = Push("FS300-1234", "00:11:22:33:44:01", (name, Passed));

            // Only three answers come back, one short of the four a filed trace gets, because the
            // app hangs up early.
            Assert.Equal(3, replies.Count);
            // Path.Combine returns an absolute second argument unchanged, so for "/tmp/unsafe.sor"
            // this checks /tmp itself.
            Assert.False(File.Exists(Path.GetFullPath(Path.Combine(app.DataFolder, name))));
            Assert.Empty(Directory.GetFiles(offloaded, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void AfterAStallMidPacketTheNextFileLands()
        {
            var trace = Enumerable.Repeat((byte)4, 0x40).ToArray();
            // The name already ends in "\0" here, because it is encoded without going through
            // Push.
            var name = Encoding.BigEndianUnicode.GetBytes("JobA/Route1/lost.sor\0");
            // A PUT with Length and Name headers, of which only the first 10 bytes are sent.
            var stalled = Packet(0x02, new byte[] { 0xC3, 0, 0, 0, 0x40 }.Concat(Header(0x01, name))).Take(10).ToArray();

            // The partial packet goes out after the CONNECT reply, followed by 5.5 s of silence.
            // The next file must still be filed.
            Push("FS300-1234", "00:11:22:33:44:01", stalled, ("JobA/Route1/t2.sor", trace));

            WaitFor(() => dashboard.CurrentlyOnDevice == "1", "the trace to be filed");
            Assert.Equal(trace, File.ReadAllBytes(Path.Combine(offloaded, "JobA", "Route1", "t2.sor")));
        }

        [Fact]
        public void ALinkTheAppHungUpShowsClosed()
        {
            IBluetoothStream link = null;
            // Captures the stream of the link the app opens, so its state can be checked once the
            // app has hung up.
            App.Messenger.Register<BluetoothDeviceConnected>(this, args => link = args.Stream);
            try
            {
                Push("FS300-1234", "00:11:22:33:44:01", ("JobA/unsafe", Passed));

                WaitFor(() => link != null, "the link");
                // After the name is dropped, the link the app hung up on must report that it is
                // not open.
                Assert.False(link.IsOpen);
                link.Close();
            }
            finally
            {
                // Unregistering in finally keeps the handler from outliving the test, even when an
                // assertion fails.
                App.Messenger.Unregister<BluetoothDeviceConnected>(this);
            }
        }

        [Fact]
        public void FocisInspectionIsNamedThroughThePopup()
        {
            // The fiber number in force before the offload is used in the file names, then
            // incremented.
            var fiber = App.AppSettings.UnamedSaveFiberNumber;

            // The two preview files are pushed as a pair, and the app asks for their name through
            // the naming popup.
            Push("FOCIS Flex2-1", "00:11:22:33:44:02", ("PREVIEW.jpg", Image("FOD,1,02,F,A")), ("PREVIEW.gif", Gif("FOD,1,02,F,A")));
            SaveNaming("Site1", "A", "B", "C1");

            // The folder is Project/End1_End2_Cable. The files are named End1-End2-Cable, the
            // three-digit fiber number, 2 and the result letter; for fiber 1 this gives
            // A-B-C1_001_2_F.jpg.
            var folder = Path.Combine(offloaded, "Site1", "A_B_C1");
            WaitFor(() => dashboard.CurrentlyOnDevice == "1", "the local count");
            Assert.True(File.Exists(Path.Combine(folder, $"A-B-C1_{fiber:000}_2_F.jpg")));
            Assert.True(File.Exists(Path.Combine(folder, $"A-B-C1_{fiber:000}_2_F.gif")));
            Assert.Equal(fiber + 1, App.AppSettings.UnamedSaveFiberNumber);
        }

        [Fact]
        public void AStrayImageDoesNotCostTheNextPair()
        {
            // The naming is set in advance and the popup is turned off, so the offload is filed
            // without a prompt.
            App.AppSettings.UnamedSaveProject = "Site1";
            App.AppSettings.UnamedSaveEnd1 = "A";
            App.AppSettings.UnamedSaveEnd2 = "B";
            App.AppSettings.UnamedSaveCable = "C1";
            App.AppSettings.ShowPopupOnEachOffload = false;

            // Two JPEGs arrive before one GIF. Only one pair may be filed, and the count must
            // still reach "1".
            Push("FOCIS Flex2-2", "00:11:22:33:44:03", ("PREVIEW.jpg", Passed), ("PREVIEW.jpg", Passed), ("PREVIEW.gif", Gif("FOD,1,02,P,A")));

            WaitFor(() => dashboard.CurrentlyOnDevice == "1", "the pair to be filed");
        }

        [Fact]
        public void NamingPopupSavesTheStrippedFields()
        {
            Drawer("Configure inspection naming");
            SaveNaming("Site A-1", "A/1", "B_2", "C #1");

            WaitFor(() => Shown is not ConfigureInspectionNamingPopup, "the popup to close");
            // Spaces, '-', '/', '_' and '#' are stripped before saving. For example, "Site A-1"
            // becomes "SiteA1" and "C #1" becomes "C1".
            Assert.Equal(new[] { "SiteA1", "A1", "B2", "C1" }, new[] { App.AppSettings.UnamedSaveProject, App.AppSettings.UnamedSaveEnd1, App.AppSettings.UnamedSaveEnd2, App.AppSettings.UnamedSaveCable });
        }

        [Theory]
        [InlineData(" -_ ", "A", nameof(Translations.PleaseEnterAProjectName))]
        [InlineData("Site1", " ", nameof(Translations.PleaseEnterBothEndNames))]
        public void NamingPopupRefusesBlankFields(string project, string end1, string toast)
        {
            var shown = Toast.Shown.Count;
            Drawer("Configure inspection naming");
            SaveNaming(project, end1, "B", "C1");

            // The expected toast text is read from the Translations property whose name the case
            // supplies.
            var text = (string)typeof(Translations).GetProperty(toast).GetValue(null);
            WaitFor(() => Toast.Shown.Skip(shown).Contains(text), text);
            // The popup stays open, and the project setting keeps its value from before the test.
            Assert.IsType<ConfigureInspectionNamingPopup>(Shown);
            Assert.Equal(settings["UnamedSaveProject"], App.AppSettings.UnamedSaveProject);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InspectionsCachedInTheBackgroundAreFiledOnReturn(bool save)
        {
            var cache = Path.Combine(app.DataFolder, "CachedOffloaded");
            // Pausing the activity puts the app in the background before the offload.
            OnMainThread(() => app.Activity.PerformPause());

            Push("FOCIS Flex2-3", "00:11:22:33:44:04", ("PREVIEW.jpg", Passed), ("PREVIEW.gif", Gif("FOD,1,02,P,A")));

            // While in the background, the pair is held as two files in CachedOffloaded, and a
            // single notification says so.
            WaitFor(() => Directory.Exists(cache) && Directory.GetFiles(cache).Length == 2, "the cached inspection");
            Assert.Single(NotificationService.Sent, sent => sent == "FlexApp: Inspection naming must be configured, Inspections are currently being cached");
            OnMainThread(() => app.Activity.PerformResume());
            if (save)
            {
                SaveNaming("Site1", "A", "B", "C1");
                // Saving the naming files the cached pair under Site1/A_B_C1.
                WaitFor(() => Directory.Exists(Path.Combine(offloaded, "Site1")) && Directory.GetFiles(Path.Combine(offloaded, "Site1", "A_B_C1"), "*_P.*").Length == 2, "the named inspection");
            }
            else
            {
                WaitFor(() => Shown is ConfigureInspectionNamingPopup, "the naming popup");
                // Cancelling the popup files nothing. In both cases the cache must end up empty.
                Tap(Shown.BindingContext, "CancelTapped");
            }
            WaitFor(() => Directory.GetFiles(cache).Length == 0, "the cache to empty");
        }

        private static void SaveNaming(string project, string end1, string end2, string cable)
        {
            // Waits for the popup, sets the four fields on the main thread, then taps Save.
            WaitFor(() => Shown is ConfigureInspectionNamingPopup, "the naming popup");
            var naming = (ConfigureInspectionNamingPopupViewModel)Shown.BindingContext;
            OnMainThread(() =>
            {
                naming.ProjectName = project;
                naming.End1Name = end1;
                naming.End2Name = end2;
                naming.CableNumber = cable;
            });
            Tap(naming, "SaveTapped");
        }

        /// <summary>
        /// The same exchange with no stalled bytes.
        /// </summary>
        private static List<string> Push(string device, string address, params (string Name, byte[] Content)[] files) => Push(device, address, null, files);

        /// <summary>
        /// Plays an instrument on the radio stand-in's port: CONNECT, a name PUT and an end-of-body PUT per
        /// file, DISCONNECT, each sent once the previous one was answered. Returns the answers, in hex,
        /// up to the app hanging up. Bytes given as stalled are sent after CONNECT, and then nothing for 5.5 s.
        /// </summary>
        private static List<string> Push(string device, string address, byte[] stalled, params (string Name, byte[] Content)[] files)
        {
            // The first packet is CONNECT, so the app's reply to it makes replies.Count equal 1.
            // That is the only moment the stalled bytes are sent.
            var packets = new List<byte[]> { ObexDefines.OBEX_CONNECT_REQUEST_MSG };
            foreach (var (name, content) in files)
            {
                // OBEX Name header value: UTF-16 big-endian text followed by a two-byte null
                // terminator.
                var nameBytes = Encoding.BigEndianUnicode.GetBytes(name).Concat(new byte[2]).ToArray();
                // Opcode 0x02 is a PUT that is not final. Header 0xC3 is the four-byte Length, of
                // which only the last byte is filled; that covers the sizes used here, up to 0x90.
                packets.Add(Packet(0x02, new byte[] { 0xC3, 0, 0, 0, (byte)content.Length }.Concat(Header(0x01, nameBytes))));
                // Opcode 0x82 is the final PUT, carrying the content in an End-of-Body header
                // (0x49).
                packets.Add(Packet(0x82, Header(0x49, content)));
            }
            // A three-byte DISCONNECT with no headers.
            packets.Add(new byte[] { 0x81, 0x00, 0x03 });
            var replies = new List<string>();
            using (var client = new TcpClient("127.0.0.1", int.Parse(Environment.GetEnvironmentVariable("CONDUITAPP_BLUETOOTH_PORT"))))
            {
                var stream = client.GetStream();
                // The first line gives the device name and address, separated by a tab and ended
                // by a newline, before any OBEX bytes.
                stream.Write(Encoding.UTF8.GetBytes($"{device}\t{address}\n"));
                try
                {
                    foreach (var packet in packets)
                    {
                        if (stalled != null && replies.Count == 1)
                        {
                            stream.Write(stalled);
                            Thread.Sleep(5500);
                        }
                        stream.Write(packet);
                        var reply = new byte[3];
                        stream.ReadExactly(reply);
                        // Bytes 1 and 2 of a reply hold its big-endian total length, including the
                        // three bytes already read. A reply of A00003 has length 3, so rest is
                        // empty.
                        var rest = new byte[(reply[1] << 8 | reply[2]) - 3];
                        stream.ReadExactly(rest);
                        replies.Add(Convert.ToHexString(reply.Concat(rest).ToArray()));
                    }
                    // Closes the sending side, then reads until the app closes the link.
                    client.Client.Shutdown(SocketShutdown.Send);
                    while (stream.Read(new byte[16]) > 0)
                    {
                    }
                }
                catch (IOException)
                {
                }
            }
            return replies;
        }

        /// <summary>
        /// The two-byte big-endian length counts the three header bytes. The name "t1.sor" is 12
        /// bytes plus a 2-byte terminator, so its header length is 17.
        /// </summary>
        private static byte[] Header(byte id, byte[] value) => new[] { id, (byte)((value.Length + 3) >> 8), (byte)(value.Length + 3) }.Concat(value).ToArray();

        /// <summary>
        /// Builds an OBEX packet: the opcode, then a length that includes its own three bytes, then
        /// the headers.
        /// </summary>
        private static byte[] Packet(byte opCode, IEnumerable<byte> headers)
        {
            var rest = headers.ToArray();
            return new[] { opCode, (byte)((rest.Length + 3) >> 8), (byte)(rest.Length + 3) }.Concat(rest).ToArray();
        }

        /// <summary>
        /// A JPEG whose comment segment carries the inspection record (the result is its 10th character).
        /// </summary>
        private static byte[] Image(string record) => new byte[] { 0xFF, 0xD8, 0xFF, 0xFE, 0, (byte)(record.Length + 2) }.Concat(Encoding.ASCII.GetBytes(record)).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();

        /// <summary>
        /// A GIF with a two-colour table and the record in a comment extension.
        /// </summary>
        private static byte[] Gif(string record) => Encoding.ASCII.GetBytes("GIF89a").Concat(new byte[] { 0, 0, 0, 0, 0x80 }).Concat(new byte[8]).Concat(new byte[] { 0x21, 0xFE, (byte)record.Length }).Concat(Encoding.ASCII.GetBytes(record)).Concat(new byte[] { 0, 0x3B }).ToArray();
    }
}
