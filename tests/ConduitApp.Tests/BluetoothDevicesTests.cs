/*
 * Drives the app's Bluetooth devices page and its automatic choice of a device, end to end through
 * the Android Bluetooth adapter. Each test starts from a devices.json list, written by
 * WriteDevices, naming which devices the Bluetooth environment offers and whether they start
 * bonded. Bond and Unbond change pairings outside the app, and Resume pauses and resumes the
 * activity so the app reacts to those changes. Assertions read the view model's rows and title on
 * the main thread, and read the stored choice through Setting and Saved. Dispose answers open
 * dialogs, switches the radio on, removes every bond and the list, then waits until nothing is
 * saved, so each test begins from the same state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Bluetooth;
using Android.Content;
using Android.Widget;
using LANLADOR.AppKit.BTClassic.Enums;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Controls.ViewAdapters;
using LANLADOR.ConduitApp.Pages;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms.Platform.Android;
using Xunit;
using App = global::ConduitApp.App;
using static ConduitApp.Tests.AppFixture;

namespace ConduitApp.Tests
{
    [Collection("App")]
    public class BluetoothDevicesTests : IDisposable
    {
        private const string FlexScan = "FS300-1A2B3C4D";
        /// <summary>
        /// Matches the first device name in every character except the last two, so the delete test
        /// can tell whether unpairing matches the exact name or only a prefix.
        /// </summary>
        private const string FlexScanTwin = "FS300-1A2B3C99";
        private const string Focis = "FOCIS Flex2-5E6F7A8B";
        private const string Bb = "BB100-0C0D0E0F";
        /// <summary>
        /// A device without an instrument-style name: the scans count only the two instruments as
        /// unpaired, and the start-up test expects it to stay out of the saved pairing list.
        /// </summary>
        private const string Headset = "Headset";

        /// <summary>
        /// The fixed address for each device name. WriteDevices, the direct adapter lookups and
        /// Bond all index this dictionary, so any name passed to them must have an entry or the
        /// lookup throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> Addresses = new Dictionary<string, string>
        {
            [FlexScan] = "00:11:22:33:55:01",
            [Focis] = "00:11:22:33:55:02",
            [Bb] = "00:11:22:33:55:03",
            [Headset] = "00:11:22:33:55:04",
            [FlexScanTwin] = "00:11:22:33:55:05",
        };

        private readonly AppFixture app;
        private readonly BluetoothAdapter adapter;
        /// <summary>
        /// The device list inside the app's data folder; tests that need other devices rewrite it,
        /// and Dispose deletes it.
        /// </summary>
        private readonly string devicesFile;

        /// <summary>
        /// Runs before each test: it accepts the terms, takes the system Bluetooth adapter, and
        /// offers three unbonded devices, namely the two instruments and the headset.
        /// </summary>
        public BluetoothDevicesTests(AppFixture app)
        {
            this.app = app;
            app.AgreeToTerms();
            adapter = ((BluetoothManager)app.Activity.GetSystemService(Context.BluetoothService)).Adapter;
            devicesFile = Path.Combine(app.DataFolder, "devices.json");
            WriteDevices(devicesFile, false, FlexScan, Focis, Headset);
        }

        public void Dispose()
        {
            // ToList copies the open dialogs before each is answered with null, so the answers do
            // not run over a collection they may change.
            Dialogs.Open.ToList().ForEach(dialog => dialog.Answer(null));
            BackToDashboard();
            // Several tests leave the radio switched off, so it is switched back on before the
            // remaining bonds are removed.
            OnMainThread(() => BluetoothAdapter.SetRadioEnabled(true));
            Unbond(adapter.BondedDevices.Select(device => device.Name).ToArray());
            File.Delete(devicesFile);
            // Saved returns the saved names followed by the selection, so an empty state is a
            // single "" and a length above one means a pairing is still recorded; a resume is
            // needed only in that case or when a selection remains.
            if (Saved().Length > 1 || Setting("LastConnectedDevice") != "")
            {
                Resume();
            }
            // Waits for exactly one empty entry and nothing else, meaning no saved pairings and no
            // selection, so the next test does not inherit a choice.
            WaitFor(() => Saved().SequenceEqual(new[] { "" }) && Setting("LastConnectedDevice") == "", "no saved devices");
        }

        [Fact]
        public void PairingAnAvailableInstrumentMovesItToPaired()
        {
            var page = OpenDevicesPage();
            var devices = (BluetoothDevicesPageViewModel)page.BindingContext;
            // The headset is offered too, but the count is two, so only the two instruments are
            // expected under Available.
            WaitFor(() => devices.Title == "2 Unpaired LANLADOR Devices Found", "the end of the scan");
            // Rows includes section headers as rows, which is why "Available" comes before the
            // device names.
            Assert.Equal(new[] { "Available", FlexScan, Focis }, Rows(devices));

            // The command runs and Shown is read in the same main-thread callback, so the
            // assertion sees the wait popup that is open while pairing is still under way.
            Assert.IsType<PleaseWaitPopup>(OnMainThread(() =>
            {
                Row(devices, FlexScan).PairCommand.Execute(null);
                return Shown;
            }));
            // Once the popup closes and the next scan ends, the paired device is expected under
            // its own Paired header and the unpaired count drops to one.
            WaitFor(() => Shown == page && devices.Title == "1 Unpaired LANLADOR Devices Found", "the end of the next scan");
            Assert.Equal(new[] { "Paired", FlexScan, "Available", Focis }, Rows(devices));
            Assert.Equal(BluetoothPairedState.Paired, Row(devices, FlexScan).BtState);
            // The analytics event is matched by its Name property, which carries the device name;
            // Last picks the newest one, so events from earlier tests do not count.
            Assert.Equal("FlexScan Device Paired", Analytics.Events.Last(e => e.Properties.GetValueOrDefault("Name") == FlexScan).Name);

            // The new list swaps the headset for a third device. With the first instrument still
            // paired, a refresh must find two unpaired devices again, the second instrument and
            // the new one.
            WriteDevices(devicesFile, false, FlexScan, Focis, Bb);
            Tap(devices, "RefreshCommand");
            WaitFor(() => devices.Title == "2 Unpaired LANLADOR Devices Found" && Rows(devices).Contains(Bb), "the refreshed list");
        }

        [Fact]
        public void RefreshingAgainAndAgainListsEachDeviceOnce()
        {
            Bond(FlexScan);
            var devices = (BluetoothDevicesPageViewModel)OpenDevicesPage().BindingContext;
            // Five refreshes are tapped one after another, without waiting for any scan to end.
            for (var tap = 0; tap < 5; tap++)
            {
                Tap(devices, "RefreshCommand");
            }
            var seen = new List<string[]>();
            // Samples the rows every 20 ms for about two seconds (100 × 20 ms) while the refreshes
            // run, so every intermediate list is checked and not just the final one.
            for (var look = 0; look < 100; look++)
            {
                seen.Add(Rows(devices));
                System.Threading.Thread.Sleep(20);
            }
            WaitFor(() => devices.Title == "1 Unpaired LANLADOR Devices Found" && !devices.Refreshing, "the end of the scans");
            // Distinct keeps first occurrences in order, so a sample equals its Distinct only when
            // no row repeats, headers included.
            Assert.All(seen, rows => Assert.Equal(rows.Distinct(), rows));
            Assert.Equal(new[] { "Paired", FlexScan, "Available", Focis }, Rows(devices));
        }

        /// <summary>
        /// Answering "No" must keep the bond and add no toast; answering "Yes" must show the
        /// deletion toast and move the row out of Paired.
        /// </summary>
        [Theory]
        [InlineData("No", true)]
        [InlineData("Yes", false)]
        public void DeletingAPairingAsksFirst(string answer, bool stillPaired)
        {
            var devices = (BluetoothDevicesPageViewModel)OpenDevicesPage().BindingContext;
            WaitFor(() => Rows(devices).Contains(FlexScan) && !devices.Refreshing, "the scan");
            Tap(Row(devices, FlexScan), "PairCommand");
            WaitFor(() => Row(devices, FlexScan)?.BtState == BluetoothPairedState.Paired && !devices.Refreshing, "the pairing");
            // The toast count before the deletion; the checks below look only at toasts added
            // after it.
            var toasts = Toast.Shown.Count;

            Tap(Row(devices, FlexScan), "DeletePairingCommand");
            WaitFor(() => Dialogs.Open.Any(), "the confirm dialog");
            var dialog = Dialogs.Open.Single();
            Assert.Contains(FlexScan, dialog.Title + dialog.Message);
            Assert.Equal(new[] { Translations.DeleteYes, Translations.DeleteNo }, dialog.Buttons);
            dialog.Answer(answer);

            if (stillPaired)
            {
                // Nothing should happen after a refusal, so there is no event to wait for; a fixed
                // half-second pause precedes the unchanged-count check.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(toasts, Toast.Shown.Count);
            }
            else
            {
                WaitFor(() => Toast.Shown.Skip(toasts).Contains("Pairing deleted for " + FlexScan), "the toast");
                WaitFor(() => Row(devices, FlexScan)?.BtState == BluetoothPairedState.NotPaired, "the device to leave Paired");
            }
            // The bond is checked on the system adapter itself, apart from what the page shows.
            Assert.Equal(stillPaired, adapter.BondedDevices.Any(device => device.Name == FlexScan));
        }

        [Fact]
        public void TheSelectedDeviceStaysUnpairedOnceItsPairingIsDeleted()
        {
            // Both instruments are bonded outside the app; after the resume the app is expected to
            // select the first one.
            Bond(FlexScan, Focis);
            Resume();
            WaitFor(() => Setting("LastConnectedDevice") == FlexScan, "the selection");
            var devices = (BluetoothDevicesPageViewModel)OpenDevicesPage().BindingContext;
            WaitFor(() => Row(devices, FlexScan)?.BtState == BluetoothPairedState.Paired && !devices.Refreshing, "the scan");

            Tap(Row(devices, FlexScan), "DeletePairingCommand");
            WaitFor(() => Dialogs.Open.Any(), "the confirm dialog");
            Dialogs.Open.Single().Answer(Translations.DeleteYes);
            // Saved lists the remaining pairings and then the selection, so this waits for the
            // second instrument alone in the list with no selection.
            WaitFor(() => Saved().SequenceEqual(new[] { Focis, "" }) && Setting("LastConnectedDevice") == "", "the saved selection to be cleared");

            // After another resume and a one-second pause, the selection must still be empty. The
            // app must neither bond the deleted device again nor fall back to the remaining one.
            BackToDashboard();
            Resume();
            System.Threading.Thread.Sleep(1000);
            Assert.Equal("", Setting("LastConnectedDevice"));
            Assert.DoesNotContain(adapter.BondedDevices, device => device.Name == FlexScan);
        }

        [Fact]
        public void DeletingAPairingUnpairsThatDeviceAndNotOneNamedAlike()
        {
            // Only the two devices with similar names are offered, and both are bonded, so
            // deleting the second must leave the first untouched.
            WriteDevices(devicesFile, false, FlexScan, FlexScanTwin);
            Bond(FlexScan, FlexScanTwin);
            var devices = (BluetoothDevicesPageViewModel)OpenDevicesPage().BindingContext;
            WaitFor(() => Row(devices, FlexScanTwin)?.BtState == BluetoothPairedState.Paired && !devices.Refreshing, "the scan");

            Tap(Row(devices, FlexScanTwin), "DeletePairingCommand");
            WaitFor(() => Dialogs.Open.Any(), "the confirm dialog");
            Dialogs.Open.Single().Answer(Translations.DeleteYes);

            // The deleted bond is awaited on the adapter; the first device must then still be
            // bonded.
            WaitFor(() => !adapter.BondedDevices.Any(device => device.Name == FlexScanTwin), "the pairing to be deleted");
            Assert.Contains(adapter.BondedDevices, device => device.Name == FlexScan);
        }

        [Fact]
        public void AFailedPairingShowsTheErrorDialog()
        {
            var devices = (BluetoothDevicesPageViewModel)OpenDevicesPage().BindingContext;
            WaitFor(() => Rows(devices).Contains(FlexScan) && !devices.Refreshing, "the scan");
            Tap(Row(devices, FlexScan), "PairCommand");
            // As soon as the bond state reads Bonding, the radio is switched off inside the poll
            // so the pairing fails part-way. The poll returns true in that same pass, so the radio
            // is switched off only once.
            WaitFor(() =>
            {
                var bonding = adapter.GetRemoteDevice(Addresses[FlexScan]).BondState == Android.Bluetooth.Bond.Bonding;
                if (bonding)
                {
                    BluetoothAdapter.SetRadioEnabled(false);
                }
                return bonding;
            }, "the bonding");

            WaitFor(() => Dialogs.Open.Any(), "the error dialog");
            var dialog = Dialogs.Open.Single();
            // Title and message are compared as a pair in one assertion.
            Assert.Equal(new[] { Translations.PairingFailed, Translations.PairKeyInvalid }, new[] { dialog.Title, dialog.Message });
            dialog.Answer(Translations.Text_Ok);
            WaitFor(() => Shown is BluetoothDevicesPage, "the wait popup to close");
            // After the failure the device must be left with no bond at all, not stuck in Bonding.
            Assert.Equal(Android.Bluetooth.Bond.None, adapter.GetRemoteDevice(Addresses[FlexScan]).BondState);
        }

        [Fact]
        public void SwitchingTheRadioOffShowsAToastAndTheDashboardIconFollows()
        {
            // The dashboard's view model is taken before leaving it, so the same instance can be
            // checked after coming back.
            var dashboard = (UploadPageViewModel)Shown.BindingContext;
            OpenDevicesPage();
            var toasts = Toast.Shown.Count;

            OnMainThread(() => BluetoothAdapter.SetRadioEnabled(false));
            WaitFor(() => Toast.Shown.Skip(toasts).Contains("Bluetooth is disabled"), "the toast");
            BackToDashboard();
            // The dashboard's Bluetooth flag must already be false when the user returns, and must
            // turn true again once the radio is back on.
            Assert.False(dashboard.BluetoothEnabled);

            OnMainThread(() => BluetoothAdapter.SetRadioEnabled(true));
            WaitFor(() => dashboard.BluetoothEnabled, "the icon to come back");
        }

        /// <summary>
        /// The devices of <paramref name="first"/> are paired outside the app and the app resumes;
        /// then those of <paramref name="then"/> are paired, those of <paramref name="unpaired"/> unpaired,
        /// and the app resumes again, or the radio is switched off and on.
        /// </summary>
        [Theory]
        [InlineData(new[] { FlexScan }, new[] { Focis }, new string[0], false, "")]
        [InlineData(new[] { FlexScan }, new[] { Focis, Bb }, new string[0], false, Focis)]
        [InlineData(new[] { FlexScan, Focis }, new string[0], new[] { FlexScan }, true, Focis)]
        [InlineData(new[] { FlexScan }, new string[0], new[] { FlexScan }, false, "")]
        public void TheDeviceToUseIsSelectedAutomatically(string[] first, string[] then, string[] unpaired, bool byRadio, string selected)
        {
            // The list offers all three devices, so every name in the cases exists. The
            // expectations differ by case: one new pairing clears the selection, two new pairings
            // select the first of them, and removing the selected device picks the other bonded
            // one or leaves the selection empty.
            WriteDevices(devicesFile, false, FlexScan, Focis, Bb);
            Bond(first);
            // Counts the analytics events for auto-connecting to the first device. The test waits
            // for that count to grow after the resume, so the connect has finished before the
            // bonds change.
            int Connects() => Analytics.Events.Count(e => e.Name == "AutoConnectToDevice" && e.Properties["Device"] == first[0]);
            var connects = Connects();
            Resume();
            WaitFor(() => Setting("LastConnectedDevice") == first[0], "the first selection");
            WaitFor(() => Connects() > connects, "the connect to end");

            Bond(then);
            Unbond(unpaired);
            if (byRadio)
            {
                OnMainThread(() => BluetoothAdapter.SetRadioEnabled(false));
                OnMainThread(() => BluetoothAdapter.SetRadioEnabled(true));
            }
            else
            {
                Resume();
            }
            // The pairings expected in the saved list, followed by the selection. For the third
            // case: both instruments, minus the first, give the second instrument; appending the
            // selection gives [second, second].
            var saved = first.Concat(then).Except(unpaired).Append(selected);
            // The selection and the saved list must match together in the same poll.
            WaitFor(() => Setting("LastConnectedDevice") == selected && Saved().SequenceEqual(saved), "the selection");
        }

        [Fact]
        public void AtStartTheFirstOfTwoNewPairingsIsSelected()
        {
            // Runs the app as a separate process on a fresh data folder. Its device list starts
            // with all three devices already bonded, the headset first.
            var data = Directory.CreateTempSubdirectory("bonded").FullName;
            WriteDevices(Path.Combine(data, "devices.json"), true, Headset, FlexScan, Focis);
            var start = HostStart(data);
            // The environment variable points the started process at that device list.
            start.Environment["CONDUITAPP_BLUETOOTH_DEVICES"] = Path.Combine(data, "devices.json");
            var settings = default(Dictionary<string, string>);
            using (var process = Process.Start(start))
            {
                process.BeginOutputReadLine();
                // The preferences file is read again on every poll. A read that fails because the
                // file is missing or locked, or that parses invalid or partial JSON, is ignored
                // until a later poll succeeds.
                WaitFor(() =>
                {
                    try
                    {
                        settings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(data, "preferences.json")));
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                    }
                    return settings?.GetValueOrDefault("LastConnectedDevice") == FlexScan && settings.ContainsKey("LastPairedDevices");
                }, "the selection at start");
                // Closing standard input is expected to end the process, which must exit within 30
                // seconds.
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(30000));
            }
            // LastPairedDevices is stored as a JSON string, so these are substring checks on that
            // text: the second instrument is saved and the headset is not.
            Assert.Contains(Focis, settings["LastPairedDevices"]);
            Assert.DoesNotContain(Headset, settings["LastPairedDevices"]);
        }

        /// <summary>
        /// Writes to a .new file and then moves it over the target with overwrite, so the list is
        /// replaced in one step rather than rewritten in place. Each entry has name, address and
        /// bonded, with the same bonded flag for all entries.
        /// </summary>
        private static void WriteDevices(string path, bool bonded, params string[] names)
        {
            File.WriteAllText(path + ".new", JsonSerializer.Serialize(names.Select(name => new { name, address = Addresses[name], bonded })));
            File.Move(path + ".new", path, true);
        }

        /// <summary>
        /// A missing key reads as "", which the tests use to mean no selection.
        /// </summary>
        private static string Setting(string key) => App.AppSettings.Get(key, string.Empty);

        /// <summary>
        /// The names in the saved LastPairedDevices, then the saved selection ("" for none).
        /// </summary>
        private static string[] Saved()
        {
            // The setting must hold JSON, because the "" returned for a missing key would make
            // Parse throw.
            var state = JsonDocument.Parse(Setting("LastPairedDevices")).RootElement;
            // lastSelectedDevice is either JSON null, read as "", or an object with a name.
            var selected = state.GetProperty("lastSelectedDevice");
            return state.GetProperty("lastPairedDevices").EnumerateArray().Select(device => device.GetProperty("name").GetString())
                .Append(selected.ValueKind == JsonValueKind.Null ? "" : selected.GetProperty("name").GetString()).ToArray();
        }

        /// <summary>
        /// Opens the page from the drawer entry and returns it only once it is the page shown.
        /// </summary>
        private static BluetoothDevicesPage OpenDevicesPage()
        {
            Drawer("Connect device");
            WaitFor(() => Shown is BluetoothDevicesPage, "the devices page");
            return (BluetoothDevicesPage)Shown;
        }

        /// <summary>
        /// Reads on the main thread; a null collection gives an empty array, so callers can use
        /// Contains without a null check.
        /// </summary>
        private static string[] Rows(BluetoothDevicesPageViewModel devices)
        {
            return OnMainThread(() => devices.BluetoothDevices?.Select(row => row.Name).ToArray() ?? new string[0]);
        }

        /// <summary>
        /// Null when no row has that name, which is why callers reach its state through ?.
        /// </summary>
        private static BluetoothDeviceViewAdapter Row(BluetoothDevicesPageViewModel devices, string name)
        {
            return OnMainThread(() => devices.BluetoothDevices?.FirstOrDefault(row => row.Name == name));
        }

        /// <summary>
        /// Pairs the devices as Android's settings would, out of the app's sight.
        /// </summary>
        private void Bond(params string[] names)
        {
            adapter.StartDiscovery();
            adapter.CancelDiscovery();
            foreach (var name in names)
            {
                adapter.GetRemoteDevice(Addresses[name]).CreateBond();
            }
            // Returns only once every named device appears among the adapter's bonded devices.
            WaitFor(() => names.All(name => adapter.BondedDevices.Any(device => device.Name == name)), "the bonds");
        }

        private void Unbond(params string[] names)
        {
            // Only bonded devices whose names are listed are touched; names that are not bonded
            // are skipped.
            foreach (var device in adapter.BondedDevices.Where(device => names.Contains(device.Name)))
            {
                // The bond is removed by calling the device's removeBond method through reflection
                // on its class.
                device.Class.GetMethod("removeBond").Invoke(device);
            }
        }

        /// <summary>
        /// Pauses and then resumes the activity; the tests use this to make the app react to bonds
        /// changed outside it.
        /// </summary>
        private void Resume()
        {
            app.Activity.PerformPause();
            app.Activity.PerformResume();
        }
    }
}
