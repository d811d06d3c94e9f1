/*
 * Drives a Bluetooth device list screen: it loads the paired devices, starts discovery for
 * unpaired ones, and merges both into one bindable collection with label rows as section headers.
 * Construction subscribes to messenger messages and the service's bond-state event, then starts a
 * refresh. Leaving the page stops any running discovery and unsubscribes, unless a pairing is in
 * progress. Pairing pushes a wait popup and asks the device service to pair; the bond-state
 * handler later pops the popup and refreshes, whatever the outcome. PairedDevices also serves as
 * the lock that guards both device lists between the refresh task and the discovery callback.
 */
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Enums;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Controls.ViewAdapters;
using LANLADOR.ConduitApp.Popups;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    /// <summary>
    /// Exposes BluetoothDevices, Refreshing, RefreshIcon, Title and three commands to the page, and
    /// reacts to Bluetooth events arriving on background threads.
    /// </summary>
    public class BluetoothDevicesPageViewModel : BasePageViewModel
    {
        #region members

        /// <summary>
        /// Backing field for RefreshIcon; writing it directly raises no change notification, so use
        /// the property.
        /// </summary>
        public string refreshIcon;
        /// <summary>
        /// Backing field for Refreshing; as with refreshIcon, only the property notifies the view.
        /// </summary>
        public bool refreshing;
        /// <summary>
        /// Never changed in place: RefreshUI replaces the whole collection each time, and the
        /// setter notifies the view.
        /// </summary>
        ObservableCollection<BluetoothDeviceViewAdapter> bluetoothDevices;
        /// <summary>
        /// Besides holding the paired adapters, this instance is the lock object for both lists.
        /// </summary>
        readonly List<BluetoothDeviceViewAdapter> PairedDevices = new List<BluetoothDeviceViewAdapter>();
        /// <summary>
        /// Cleared at each StartDiscovery and refilled only by DeviceDiscovered, so it holds just
        /// the current search's results.
        /// </summary>
        readonly List<BluetoothDeviceViewAdapter> UnpairedDevices = new List<BluetoothDeviceViewAdapter>();
        /// <summary>
        /// Set by PairDevice and cleared when a bond leaves Bonding or the page appears again;
        /// while true, OnDisappearing keeps the subscriptions so the bond result still reaches this
        /// instance.
        /// </summary>
        bool NotGoingBack;
        #endregion

        #region Constructor

        /// <summary>
        /// The commands are created before any refresh because every adapter built during a refresh
        /// captures PairCommand or DeletePairingCommand. Subscribing before RefreshAllDevices means
        /// events raised during the first refresh are not missed.
        /// </summary>
        public BluetoothDevicesPageViewModel()
        {
            Logger.PageOpened("The bluetooth Devices Page was opened");

            RefreshIcon = Base64Images.RefreshIcon;

            RefreshCommand = new Command(RefreshTapped);
            PairCommand = new Command<BluetoothDeviceViewAdapter>(PairTapped);
            DeletePairingCommand = new Command<BluetoothDeviceViewAdapter>(DeleteSelectedTapped);

            SubscribeToMessages();
            RefreshAllDevices();

            // Log analytics
            AnalyticsService.BluetoothpairingPageOpened();
        }

        #endregion

        #region Public Properties

        public ObservableCollection<BluetoothDeviceViewAdapter> BluetoothDevices
        {
            get { return bluetoothDevices; }
            set
            {
                bluetoothDevices = value;
                OnPropertyChanged(nameof(BluetoothDevices));
            }
        }

        /// <summary>
        /// Gets or sets the delete pairing.
        /// </summary>
        /// <value>The delete pairing.</value>
        public Command DeletePairingCommand { get; set; }

        /// <summary>
        /// Gets or sets the pair command.
        /// </summary>
        /// <value>The pair command.</value>
        public Command PairCommand { get; set; }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        /// <value>The refresh command.</value>
        public Command RefreshCommand { get; set; }

        public string RefreshIcon
        {
            get { return refreshIcon; }
            set
            {
                refreshIcon = value;
                OnPropertyChanged(nameof(RefreshIcon));
            }
        }

        public bool Refreshing
        {
            get { return refreshing; }
            set
            {
                refreshing = value;
                OnPropertyChanged(nameof(Refreshing));
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// RefreshPairedDevices blocks on the returned task with Wait, so callers of that path must
        /// not be on the UI thread.
        /// </summary>
        public async Task<List<BluetoothDevice>> GetPairedDevices()
        {
            Logger.Information("Refreshing Paired Devices", callerMethodName: nameof(GetPairedDevices));

            return await BluetoothDeviceManager.GetPairedBraviLin();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // This page is not going back
            NotGoingBack = false;
        }

        /// <summary>
        /// Called when the device is paired.
        /// </summary>
        public async void OnDevicePaired()
        {
            // A failure to pop the popup is swallowed so that the list refresh below still runs.
            try
            {
                Logger.Information($"Device has been paired", callerMethodName: nameof(OnDevicePaired));
                await NavigationService.PopPopup();
            }
            catch { }
            RefreshAllDevices();
        }

        /// <summary>
        /// Called when the device is unpaired
        /// </summary>
        public async void OnDeviceUnPaired()
        {
            try
            {
                Logger.Information($"Device has been UnPaired", callerMethodName: nameof(OnDeviceUnPaired));
                await NavigationService.PopPopup();
            }
            catch { }
            RefreshAllDevices();
        }

        /// <summary>
        /// Refreshing is true only while a search is active, so discovery is cancelled only when
        /// one is running. Subscriptions are dropped unless a pairing is under way.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            Logger.Information("the bluetooth devices page is disapearing", callerMethodName: nameof(OnDisappearing));
            if (Refreshing)
            {
                StopDiscovery();
            }

            if (!NotGoingBack)
            {
                UnsubscribeToMessages();
            }
        }

        /// <summary>
        /// async void started from PairTapped. The wait popup stays up until BondStateChanged or
        /// the failure handler pops it.
        /// </summary>
        public async void PairDevice(BluetoothDeviceViewAdapter device)
        {
            try
            {
                Logger.Information("Attempting to pair to device", callerMethodName: nameof(PairDevice));
                // Set NotGoingBack to true so that we don't try and unregister from UI update messages.
                NotGoingBack = true;
                await NavigationService.PushPopup(new PleaseWaitPopup());

                // The pairing result is not returned here; it arrives later through
                // BondStateChanged, which reports the Bonding to Bonded or Bonding to failed
                // transition.
                BluetoothDeviceService.StartPairingWithDevice(new BluetoothDevice
                {
                    Address = device.Address,
                    Name = device.Name
                });
            }
            catch (Exception ex)
            {
                Logger.Exception("Error connecting to Bluetooth device: " + device.Name, ex);
                // Reuses the connection-failed handler, which shows an error dialog, restarts the
                // refresh and tries to pop the popup.
                OnBluetoothConnectionFailedMessage(new BluetoothConnectionFailedMessage
                {
                    BluetoothDeviceName = device.Name
                });
                await NavigationService.PopPopup();
            }
        }

        /// <summary>
        /// The order matters: paired devices are loaded and shown first, and only then does
        /// discovery start. Discovery clears UnpairedDevices, and its callback checks PairedDevices
        /// to skip units that are already paired. Runs off the UI thread because
        /// RefreshPairedDevices blocks. One refresh runs at a time, and the discovery callback
        /// waits for it, as both work on the same lists.
        /// </summary>
        public void RefreshAllDevices()
        {
            Task.Run(() =>
            {
                lock (PairedDevices)
                {
                    // Load the paired devices
                    RefreshPairedDevices();
                    RefreshUI();
                    // Start looking for unpaired devices
                    RefreshUnPairedDevices();
                }
            });
        }

        /// <summary>
        /// Clears the list before reloading, so repeated calls never duplicate entries. Paired
        /// adapters get a null pair command, so only deletion is wired for them.
        /// </summary>
        public void RefreshPairedDevices()
        {
            Logger.Information("Refreshing Paired Devices", callerMethodName: nameof(RefreshPairedDevices));
            // get the paired devices
            PairedDevices.Clear();
            var devices = GetPairedDevices();
            // Blocks the calling thread until the paired list arrives; RefreshAllDevices calls
            // this from a pool thread for that reason.
            devices.Wait();
            foreach (var device in devices.Result)
            {
                PairedDevices.Add(new BluetoothDeviceViewAdapter(device,
                                                                 BluetoothPairedState.Paired,
                                                                 null,
                                                                 DeletePairingCommand));
            }
        }

        /// <summary>
        /// Builds a fresh flat list of section labels and devices. For example, with 2 paired and 3
        /// unpaired adapters it gives seven rows: Paired label, p1, p2, Available label, u1, u2,
        /// u3. If only unpaired devices exist, just the Available section appears.
        /// </summary>
        public void RefreshUI()
        {
            Logger.Information("Refreshing the bluetooth devices list UI", callerMethodName: nameof(RefreshUI));

            var deviceList = new List<BluetoothDeviceViewAdapter>();

            if (PairedDevices.Count > 0)
            {
                AddSeparator(deviceList, Translations.Paired);
                deviceList.AddRange(PairedDevices);
            }
            if (UnpairedDevices.Count > 0)
            {
                // Add the separator to the list
                AddSeparator(deviceList, Translations.Available);
                // Add the unpaired devices to the list view
                foreach (var device in UnpairedDevices)
                {
                    // Make sure these devices aren't already in the list
                    if (!PairedDevices.Contains(device))
                    {
                        deviceList.Add(device);
                    }
                }
            }
            // The title changes here only when both lists are empty. Otherwise the current title,
            // such as the searching text, is left alone.
            if (UnpairedDevices.Count == 0 && PairedDevices.Count == 0)
            {
                Title = Translations.No_LANLADOR_Device_Found;
            }

            // Assigning a new collection raises the property change from whatever thread called
            // RefreshUI, which is often a background one.
            BluetoothDevices = new ObservableCollection<BluetoothDeviceViewAdapter>(deviceList);
        }

        /// <summary>
        /// Restarts discovery. If a search is already running, it is cancelled first, with a 200 ms
        /// pause before the new one starts.
        /// </summary>
        public void RefreshUnPairedDevices()
        {
            Logger.Information("Refreshing unpaired devices", callerMethodName: nameof(RefreshUnPairedDevices));

            if (BluetoothDeviceService.IsDiscovering)
            {
                StopDiscovery();
                Thread.Sleep(200);
            }

            StartDiscovery();
            Title = "Searching For LANLADOR Devices";
        }

        /// <summary>
        /// Sets Refreshing before the search begins. It returns to false through the completion
        /// callback or through StopDiscovery.
        /// </summary>
        public void StartDiscovery()
        {
            Logger.Information("Starting Discovery", callerMethodName: nameof(StartDiscovery));

            // We are refreshing and have no unpaired devices
            Refreshing = true;
            // Runs under the PairedDevices lock when called from RefreshAllDevices, so a callback
            // still arriving from an earlier search cannot add devices while this list is cleared.
            UnpairedDevices.Clear();
            // Call the discover method passing in the call back
            BluetoothDeviceManager.DiscoverBraviLin(DeviceDiscovered);
        }

        /// <summary>
        /// Clears Refreshing right away rather than waiting for a completion callback.
        /// </summary>
        public void StopDiscovery()
        {
            Logger.Information("Stopping Discovery", callerMethodName: nameof(StopDiscovery));

            Refreshing = false;
            BluetoothDeviceManager.CancelDiscovery();
        }

        /// <summary>
        /// Permission-granted and Bluetooth-enabled messages both start a full refresh. A disabled
        /// message only shows a toast and records an event. Connection failures go to
        /// OnBluetoothConnectionFailedMessage.
        /// </summary>
        public void SubscribeToMessages()
        {
            Logger.Information("Subscribing to messages", callerMethodName: nameof(SubscribeToMessages));

            Messenger.Register<DiscoveryPermissionGrantedMessage>(this, (msg) => { RefreshAllDevices(); }, false);

            Messenger.Register<BluetoothEnabledMessage>(this, (msg) =>
            {
                RefreshAllDevices();
            }, false);

            Messenger.Register<BluetoothConnectionFailedMessage>(this, OnBluetoothConnectionFailedMessage, false);

            Messenger.Register<BluetoothDisabledMessage>(this, (msg) =>
            {
                var notification = "Bluetooth is disabled";
                ToastNotificationService?.NotifyFail(notification);
                CrashAnalyticsReportingService?.TrackEvent(notification);

            }, false);

            // We should subscribe manually as the BLTTransceiverService is instantiated very early. Ordinarily this is fine. However, the BTTrasnceiverService
            // is set to start upon LaunchRetune. Therefore during boot we may miss some events thereby missing a connection attempt.
            BluetoothDeviceService.DeviceBondStateChanged += BondStateChanged;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A label row is a device with the label as its name, an empty address and the Label
        /// state, carrying both commands.
        /// </summary>
        private void AddSeparator(List<BluetoothDeviceViewAdapter> deviceList, string label)
        {
            deviceList.Add(new BluetoothDeviceViewAdapter(new BluetoothDevice() { Name = label, Address = string.Empty },
                                                          BluetoothPairedState.Label,
                                                          PairCommand,
                                                          DeletePairingCommand));
        }

        /// <summary>
        /// Bonds the state changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void BondStateChanged(object sender, Tuple<BluetoothDevice, BluetoothBondState, BluetoothBondState> e)
        {
            Logger.Information($"A bond state has changed for a bluetooth device, PrevState=\"{e.Item3.ToString()}\"NewState=\"{e.Item2.ToString()}\"",
                                        callerMethodName: nameof(BondStateChanged));

            var previousState = e.Item3;
            var newState = e.Item2;

            if (previousState == BluetoothBondState.Bonded)
            {
                if (newState == BluetoothBondState.NotBonded)
                {
                    OnDeviceUnPaired();
                    AnalyticsService.DeviceUnpaired(e.Item1);
                }
            }
            else if (previousState == BluetoothBondState.Bonding)
            {
                // Any end to Bonding finishes the pairing flow, so OnDisappearing may unsubscribe
                // again.
                NotGoingBack = false;
                if (newState == BluetoothBondState.Bonded)
                {
                    OnDevicePaired();
                    AnalyticsService.DevicePaired(e.Item1);

                }
                else
                {
                    OnDevicePairFailed();

                }
            }
        }

        /// <summary>
        /// async void, bound to DeletePairingCommand. The list is not refreshed here; a later
        /// Bonded to NotBonded bond change runs OnDeviceUnPaired, which refreshes it.
        /// </summary>
        private async void DeleteSelectedTapped(BluetoothDeviceViewAdapter device)
        {
            Logger.UserInteraction($"Delete Selected Tapped on device :{device.Name}");

            // Display a confirmation prompt
            await DialogService.ShowMessage(
                Translations.DeletePairingPrompt,
                string.Format(Translations.DeletePairingConfirmation, device.Name),
                Translations.DeleteYes,
                Translations.DeleteNo,
                userConfirmedDelete =>
                {
                    // The dialog callback moves its work to a pool thread, so the delete call
                    // stays off the UI thread.
                    Task.Run(() =>
                    {
                        if (!userConfirmedDelete)
                        {
                            Logger.UserInteraction($"User cancelled delete on device :{device.Name}");
                            return;
                        }

                        Logger.UserInteraction($"User confirmed delete on device :{device.Name}");
                        // Get the selected item
                        if (device == null)
                        {
                            Logger.Warning("User trying to delete a device which is no longer in the UI");
                            return;
                        }
                        Logger.Information($"Deleting pairing for device: {device.Name}", callerMethodName: nameof(DeleteSelectedTapped));
                        CrashAnalyticsReportingService?.TrackEvent("OnDeletePairing", new Dictionary<string, string> { { "Device", device.Name } });
                        // Delete the pairing
                        BluetoothDeviceManager.DeletePairedDevice(device);
                    });
                });
        }

        /// <summary>
        /// Device discovered callback.
        /// This is called on a background thread.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="discoveryCompleted">If set to <c>true</c> discovery completed.</param>
        private void DeviceDiscovered(BluetoothDevice device, bool discoveryCompleted)
        {
            if (device != null && !string.IsNullOrEmpty(device.Name))
            {
                Logger.Information($"Device Discovered! name is:{device.Name}", callerMethodName: nameof(DeviceDiscovered));
            }

            // Check to see if we have completed discovery
            if (discoveryCompleted)
            {
                Logger.Information("Discovery finished", callerMethodName: nameof(DeviceDiscovered));

                // The completion title reflects the final counts. For example, 0 unpaired and 2
                // paired gives "No Unpaired LANLADOR Devices Found", and 3 unpaired gives "3
                // Unpaired LANLADOR Devices Found".
                if (UnpairedDevices.Count == 0 && PairedDevices.Count == 0)
                {
                    Title = Translations.No_LANLADOR_Device_Found;
                }
                else if (UnpairedDevices.Count == 0 && PairedDevices.Count != 0)
                {
                    Title = "No Unpaired LANLADOR Devices Found";
                }
                else
                {
                    Title = $"{UnpairedDevices.Count.ToString()} Unpaired LANLADOR Devices Found";
                }
                // Marks the search finished. No UI rebuild happens here, since each added device
                // already triggered one.
                Refreshing = false;
                return;
            }
            else
            {
                // we have a device populate it in the list view
                if (device == null || string.IsNullOrEmpty(device.Name)) return;
                // Waits for a running RefreshAllDevices to finish, so the paired list is complete
                // before it is checked.
                lock (PairedDevices)
                {
                    // Deduplicates by Name across both lists. For example, a device named like a
                    // paired one is skipped, and a second report of the same name within one
                    // search is ignored.
                    if (!PairedDevices.Where(d => d.Name == device.Name).Any() && !UnpairedDevices.Where(d => d.Name == device.Name).Any())
                    {
                        var deviceAdapter = new BluetoothDeviceViewAdapter(device, BluetoothPairedState.NotPaired, PairCommand, DeletePairingCommand);
                        UnpairedDevices.Add(deviceAdapter);

                        // refresh the UI
                        RefreshUI();
                    }
                }
            }
        }

        /// <summary>
        /// Awaits the error dialog before refreshing and popping the popup. A null BluetoothError
        /// gets the generic dialog, because a null message never equals "PairKeyInvalid".
        /// </summary>
        private async void OnBluetoothConnectionFailedMessage(BluetoothConnectionFailedMessage msg)
        {
            Logger.Warning("Bluetooth connection failed message received, Name:" + msg.BluetoothDeviceName + " message:" + msg.BluetoothError?.ToString());
            Title = Translations.Tap_To_Connect;

            if (msg.BluetoothError?.Message != "PairKeyInvalid")
            {
                await DialogService.ShowError(message: Translations.NoFlexScanFound,
                                              title: Translations.CouldNotConnect,
                                              buttonText: Translations.Text_Ok,
                                              afterHideCallback: null);
            }
            else
            {
                await DialogService.ShowError(message: Translations.PairKeyInvalid,
                                                 title: Translations.PairingFailed,
                                                 buttonText: Translations.Text_Ok,
                                                 afterHideCallback: null);
            }

            RefreshAllDevices();

            try
            {
                await NavigationService.PopPopup();
            }
            catch (Exception ex)
            {
                Logger.Exception("Couldn't dismiss the popup", ex);
            }
        }

        /// <summary>
        /// Reached when Bonding ends in any state other than Bonded. Like the success path, it pops
        /// the wait popup and refreshes.
        /// </summary>
        private async void OnDevicePairFailed()
        {
            Logger.Information("Bluetooth Pair Failed", callerMethodName: nameof(OnDevicePairFailed));

            try
            {
                await NavigationService.PopPopup();
            }
            catch { }

            RefreshAllDevices();
        }

        /// <summary>
        /// Rows whose name equals the Tap_Below or NoFlexScanFound text do not start pairing.
        /// </summary>
        private void PairTapped(BluetoothDeviceViewAdapter device)
        {
            if (device.Name.Equals(Translations.Tap_Below) || device.Name.Equals(Translations.NoFlexScanFound)) return;
            Logger.UserInteraction($"user requested pair on {device.Name}");
            PairDevice(device);
        }

        /// <summary>
        /// Refreshing is set at once so the view responds before the background refresh gets going;
        /// RefreshAllDevices then queues its own task.
        /// </summary>
        private void RefreshTapped(object obj)
        {
            Logger.UserInteraction("the user tapped the Refresh button on the bluetooth devices page");
            Refreshing = true;

            Task.Run(() =>
            {
                RefreshAllDevices();
            });
        }

        /// <summary>
        /// Unsubscribes from messages.
        /// </summary>
        private void UnsubscribeToMessages()
        {
            Logger.Information("unsubscribing from messages for the bluetooth devices page.", callerMethodName: nameof(UnsubscribeToMessages));
            BluetoothDeviceService.DeviceBondStateChanged -= BondStateChanged;

            Messenger.Unregister(this);
        }

        #endregion

    }

}
