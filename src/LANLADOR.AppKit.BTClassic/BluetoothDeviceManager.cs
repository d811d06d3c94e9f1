using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LANLADOR.AppKit.BTClassic.Abstracts;
using LANLADOR.AppKit.BTClassic.Enums;
using LANLADOR.AppKit.BTClassic.Interfaces;
using LANLADOR.AppKit.BTClassic.Messages;
using LANLADOR.AppKit.Core;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Newtonsoft.Json;

namespace LANLADOR.AppKit.BTClassic
{
    /// <summary>
    /// Keeps the selected classic Bluetooth device, the adapter on/off state and the connection
    /// status in step with adapter events and app messages. The selected device and the filtered
    /// paired-device list persist in app settings, and status changes go out as messenger
    /// broadcasts.
    /// </summary>
    public class BluetoothDeviceManager : IBluetoothDeviceManager
    {
        /// <summary>
        /// All dependencies come from the service locator, so every listed service must be
        /// registered before this manager is built. Adapter events are hooked here, so this
        /// instance receives them for as long as the service lives.
        /// </summary>
        public BluetoothDeviceManager()
        {
            Logger = ServiceLocator.Current.GetInstance<ILogger>();
            Messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            AppSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
            BluetoothDeviceService = ServiceLocator.Current.GetInstance<IBluetoothDeviceService>();
            CrashAnalyticsReportingService = ServiceLocator.Current.GetInstance<ICrashAnalyticsReportingService>();
            DialogService = ServiceLocator.Current.GetInstance<IDialogService>();

            BluetoothDeviceService.BluetoothDisabled += OnBluetoothDisabled;
            BluetoothDeviceService.BluetoothEnabled += OnBluetoothEnabled;
            BluetoothDeviceService.DeviceDiscovered += OnDeviceDiscovered;
            BluetoothDeviceService.DeviceBondStateChanged += OnDeviceBondStateChanged;

            // IMPORTANT: Any singleton services that implement IBluetoothDeviceManager should *ALWAYS* return a default constructed BluetoothDeviceState object 
            // from here, *NEVER* call LoadBluetoothDeviceState() from the constructor as the timing and sequence of service instantiation 
            // is not guaranteed and the default constructed BluetoothDeviceState is a perfectly valid startup state.
            BluetoothDeviceState = new BluetoothDeviceState { IsDirty = false };
            // Status starts at Init so that InitDeviceConnection can tell a first start apart from
            // a later, deliberate Disconnected.
            ConnectionStatus = DeviceConnectionStatus.Init;
            // The adapter is assumed OFF until UpdateBluetoothAdapterState or an enabled event
            // says otherwise. This keeps InitDeviceConnection from connecting before the real
            // state is known.
            BluetoothAdapterState = BluetoothState.OFF;

            RegisterMessageHandlers();
        }

        #region BTClassic Impl

        public enum DeviceConnectionStatus
        {
            Init = 0,
            Disconnected,

            // Pairing
            PairingToDevice,

            // Connectiion
            Connected_Idle,
            Connected_Active
        }

        public BluetoothState BluetoothAdapterState { get; private set; } = BluetoothState.OFF;

        /// <summary>
        /// The locks are static, so all instances share the dialog and status locks. Each lock only
        /// guards its own field pair.
        /// </summary>
        private static readonly object _dialogLock = new object();
        private static readonly object _stateLock = new object();

        private LANLADOR.AppKit.BTClassic.Abstracts.BluetoothClient _bluetoothClient;
        private Action<BluetoothDevice, bool> _deviceFoundAction;
        private bool _dialogShowing;
        private BluetoothDevice _lastSelectedDevice;
        private BluetoothDevice _pairingToDevice;
        private DeviceConnectionStatus _prePairingState;

        /// <summary>
        /// This returns the last selected device even while the connection status is Disconnected
        /// or PairingToDevice. Use IsDeviceConnected to know whether a link is up.
        /// </summary>
        public BluetoothDevice ConnectedDevice => BluetoothDeviceState.LastSelectedDevice;
        public string ConnectedDeviceName => BluetoothDeviceState.LastSelectedDevice?.Name ?? string.Empty;

        public DeviceConnectionStatus ConnectionStatus { get; private set; }
        public bool IsDiscovering => BluetoothDeviceService.IsDiscovering;

        private IAppSettings AppSettings { get; }
        private IBluetoothDeviceService BluetoothDeviceService { get; }
        private BluetoothDeviceState BluetoothDeviceState { get; set; }
        private ICrashAnalyticsReportingService CrashAnalyticsReportingService { get; }
        private IDialogService DialogService { get; }
        private ILogger Logger { get; }
        private IMessenger Messenger { get; }

        public void CancelDiscovery()
        {
            BluetoothDeviceService.CancelDiscovery();
            // Clearing the callback stops late discovery events from reaching a caller that has
            // stopped listening.
            _deviceFoundAction = null;
        }

        public async Task ConnectToDevice(BluetoothDevice device)
        {
            Logger.Debug($"Connecting to device: {device} ...");
            if (!BluetoothDeviceService.IsDevicePaired(device))
            {
                Logger.Debug("Device is not already paired, starting pairing process...");
                StartPairingWithDevice(device);
            }
            else
            {
                await ConnectToPairedDevice(device);
            }
        }

        public void DeletePairedDevice(BluetoothDevice device)
        {
            // Deleting the connected device disconnects first, so the client is not left talking
            // to an unpaired device. The selection is also cleared and saved as part of this.
            if (IsDeviceConnected() && device.Equals(ConnectedDevice))
            {
                DisconnectFromDevice();
            }
            BluetoothDeviceService.DeletePairedDevice(device.Name);
            // Refreshes and saves the filtered paired list so the removed device does not show up
            // as removed again on the next FindDeviceToUse.
            UpdatePairedBraviLin(true);
        }

        public void DisconnectFromDevice()
        {
            Logger.Debug($"Disconnecting from {BluetoothDeviceState.LastSelectedDevice?.ToString() ?? "<none>"} ...");
            _bluetoothClient?.DisconnectFromDevice();
            _bluetoothClient = null;
            BluetoothDeviceState.LastSelectedDevice = null;
            SaveBluetoothDeviceState();
            SetConnectionStatus(DeviceConnectionStatus.Disconnected);
            // Called with null to signal that no device is waiting for files. It currently always
            // returns true.
            WaitForFiles(null);
            Messenger.Send(new BluetoothDeviceStatusMessage
            {
                DeviceSelected = false,
                DeviceConnected = false,
                Device = null,
                BluetoothEnabled = true
            });
        }

        public void DiscoverBraviLin(Action<BluetoothDevice, bool> deviceFoundAction = null)
        {
            // A null callback is allowed. Discovered devices are then reported only through
            // DeviceDiscoveredMessage.
            _deviceFoundAction = deviceFoundAction;
            BluetoothDeviceService.DiscoverDevices();
        }

        /// <summary>
        /// Decides which device to auto-connect to, or returns null for a disconnected session. A
        /// single new pairing is taken only if nothing was selected before. With several new
        /// pairings the first one is taken even if a device was selected. If the selected device
        /// was unpaired, the first remaining paired device is taken.
        /// </summary>
        public async Task<BluetoothDevice> FindDeviceToUse()
        {
            // First, load the current BluetoothDeviceState from settings; it's the
            // combination of the data we already stored from a previous session,
            // along with the current paired devices list from the Bluetooth Adapter; we 
            // may use some or all of it as-is, or change a few things here.
            LoadBluetoothDeviceState();

            // Order matters here. The previous list must be captured before
            // UpdatePairedBraviLin assigns a new list. The old reference stays intact, so
            // the two lists can be compared: for example, old {A,B} against new {B,C} gives Added
            // {C} and Removed {A}.
            var previouslySelected = BluetoothDeviceState.LastSelectedDevice;
            var previousDevices = BluetoothDeviceState.LastPairedDevices;
            // Passing false keeps the refreshed list unsaved. The decision below is not persisted
            // until a connect or disconnect saves the state.
            var currentDevices = UpdatePairedBraviLin(false);

            // Always update the paired device list from the Bluetooth adapter regardless of Bluetooth
            // state to understand how these lists may have changed while the app was offline.
            var deviceChanges = BluetoothDeviceUtils.DetectPairingChanges(previousDevices, currentDevices);
            Logger.Debug($"Paired devices analysis returned: deviceChanges={deviceChanges}");
            if (deviceChanges.Added.Count > 0)
            {
                if (deviceChanges.Added.Count == 1)
                {
                    var added = deviceChanges.Added[0];
                    if (previouslySelected != null)
                    {
                        //
                        // Spec says:
                        // The app remembers
                        // the previously used paired device but a new device has also paired with this device. 
                        // In this case, the app will not switch to the new device until the user explicitly
                        // performs device switching action, for example, in the Device Switching screen.
                        //
                        return null;
                    }
                    // Implied: if previouslySelected == null, then we will try to auto-connect to
                    // the newly paired device...
                    Logger.Information($"New device paired outside of the App, switching to it: {added.Name}:{added.Address}");
                    return added;
                }
                // With more than one new pairing, the first one is used whatever was selected
                // before. The adapter's list order decides which one that is.
                var addedFirst = deviceChanges.Added[0];
                Logger.Information($"Multiple new device paired outside of the App, switching to first device: {addedFirst.Name}:{addedFirst.Address}");
                return addedFirst;
            }

            if (previouslySelected != null && deviceChanges.Removed.Count > 0)
            {
                // Default
                var removedDevice = deviceChanges.Removed.FirstOrDefault(b => b.Name == previouslySelected.Name);
                if (removedDevice != null && removedDevice.Equals(previouslySelected))
                {
                    //
                    // REPLACE Spec:
                    // “Remember my selection” is unchecked (or doesn’t exist as a choice),
                    // **and the previously selected device is removed**, App automatically switches to the next device 
                    // from the Paired Devices list.
                    // This automatic transition is equalling to the app switch action in above switch flow with the following difference:
                    // 1) the system does not show AppSwitch - Dialog when a device removal occurs, and
                    // 2) the system shows a toast
                    //
                    // IMPORTANT: We ARE going to switch to the next device from the Paired Devices list *regardless* of the 
                    // *remember selection* setting, so we will switch to the available device: Toast handled on
                    // the UI side, not here!
                    //
                    if (currentDevices.Count > 0)
                    {
                        // This is the first entry of the already filtered, current paired list.
                        // The device that was just removed cannot be in that list.
                        var nextDevice = currentDevices[0];
                        Logger.Information($"Previously selected device has been un-paired, switching to: {nextDevice.Name}:{nextDevice.Address}");
                        return nextDevice;
                    }
                    // No other devices to connect to, so return null and we'll start a disconnected session...
                    return null;
                }
            }

            // Otherwise, use last selected device, reloaded from session...
            return BluetoothDeviceState.LastSelectedDevice;
        }

        public DeviceConnectionStatus GetConnectionStatus()
        {
            DeviceConnectionStatus state;
            // Reads under the same lock as the setters, so a status is never read halfway through
            // a conditional update.
            lock (_stateLock)
            {
                state = ConnectionStatus;
            }
            return state;
        }

        public Task<List<BluetoothDevice>> GetPairedBraviLin()
        {
            // Queries the adapter on a pool thread. It saves the refreshed list as a side effect.
            return Task.Run(() => UpdatePairedBraviLin());
        }

        public async Task InitDeviceConnection()
        {
            Logger.Debug("+++++++++++ InitDeviceConnection() ++++++++++++++");

            // Only a first start moves from Init to Disconnected. Any status already set, such as
            // PairingToDevice or Connected_Idle, is left untouched by this step.
            SetConnectionStatusIf(() => ConnectionStatus == DeviceConnectionStatus.Init, DeviceConnectionStatus.Disconnected);

            // Don't try to connect if Bluetooth is disabled...
            if (BluetoothAdapterState != BluetoothState.ON)
            {
                Logger.Information("Bluetooth is disabled, cannot initialize connection to device.");
                return;
            }

            var deviceToConnectTo = await FindDeviceToUse();
            Logger.Debug($"Determined deviceToConnectTo={deviceToConnectTo?.ToString() ?? "<none>"}");

            if (deviceToConnectTo == null)
            {
                SetConnectionStatus(DeviceConnectionStatus.Disconnected);
                // The selection is cleared and saved so the next start does not try the same
                // device again.
                BluetoothDeviceState.LastSelectedDevice = null;
                SaveBluetoothDeviceState();
                Messenger.Send(new BluetoothDeviceStatusMessage
                {
                    DeviceSelected = false,
                    DeviceConnected = false,
                    Device = null,
                    BluetoothEnabled = true
                });
            }
            else
            {
                Logger.Debug($"Calling ConnectToDevice() for {deviceToConnectTo} ...");
                try
                {
                    await ConnectToDevice(deviceToConnectTo);
                    // The event is recorded once ConnectToDevice returns. If the device was
                    // unpaired, that return happens when pairing has only started, not when a
                    // connection exists.
                    CrashAnalyticsReportingService?.TrackEvent("AutoConnectToDevice", new Dictionary<string, string>
                    {
                        { "Device", deviceToConnectTo?.Name }
                    });
                }
                catch (Exception ex)
                {
                    Logger.Exception($"Error initializing connection to Bluetooth device {deviceToConnectTo}", ex);
                    Messenger.Send(new BluetoothConnectionFailedMessage
                    {
                        BluetoothDeviceName = deviceToConnectTo.Name,
                        BluetoothError = ex
                    });
                }
            }
        }

        public bool IsBluetoothEnabled()
        {
            return BluetoothDeviceService.IsBluetoothEnabled();
        }

        public bool IsDeviceConnected()
        {
            var status = GetConnectionStatus();
            return status == DeviceConnectionStatus.Connected_Idle || status == DeviceConnectionStatus.Connected_Active;
        }

        public bool IsDeviceSelected()
        {
            return BluetoothDeviceState?.LastSelectedDevice != null;
        }

        public void OnPause()
        {
            // Saves only when there are unsaved changes. A missing state counts as clean.
            if (BluetoothDeviceState?.IsDirty ?? false)
            {
                SaveBluetoothDeviceState();
            }
        }

        public void OnResume()
        {
            UpdateBluetoothAdapterState();
            // Resets the dialog flag so a new unsolicited-pairing prompt can be shown after the
            // app returns.
            SetDialogShowing(false);

            // Run on a background thread, unless a pairing process is still in progress.
            if (GetConnectionStatus() != DeviceConnectionStatus.PairingToDevice)
            {
                // Fire-and-forget. Exceptions inside InitDeviceConnection are already logged and
                // broadcast there.
                Task.Run(async () => { await InitDeviceConnection(); });
            }
        }

        /// <summary>
        /// Returns the previous status so a caller can restore it later, as StartPairingWithDevice
        /// does.
        /// </summary>
        public DeviceConnectionStatus SetConnectionStatus(DeviceConnectionStatus newState)
        {
            var oldState = ConnectionStatus;
            lock (_stateLock)
            {
                oldState = ConnectionStatus;
                ConnectionStatus = newState;
            }
            return oldState;
        }

        /// <summary>
        /// The condition runs inside the lock, so the check and the update happen as one step. A
        /// null condition changes nothing and returns false.
        /// </summary>
        public bool SetConnectionStatusIf(Func<bool> cond, DeviceConnectionStatus newState)
        {
            var changed = false;
            if (cond == null)
            {
                return false;
            }
            lock (_stateLock)
            {
                if (cond())
                {
                    ConnectionStatus = newState;
                    changed = true;
                }
            }
            return changed;
        }

        public bool SetDialogShowing(bool newState)
        {
            var oldState = _dialogShowing;
            lock (_dialogLock)
            {
                oldState = _dialogShowing;
                _dialogShowing = newState;
            }
            return oldState;
        }

        /// <summary>
        /// This is an atomic test-and-set. Only the first caller gets true until
        /// SetDialogShowing(false) clears the flag.
        /// </summary>
        public bool TrySetDialogShowingIfIdle()
        {
            var success = false;
            lock (_dialogLock)
            {
                if (!_dialogShowing)
                {
                    _dialogShowing = true;
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Exceptions from InitDeviceConnection are
        /// handled inside it.
        /// </summary>
        public async void UpdateBluetoothAdapterState(bool connectWhenBluetoothEnabled = false)
        {
            var newState = BluetoothDeviceService.IsBluetoothEnabled() ? BluetoothState.ON : BluetoothState.OFF;
            Logger.Debug($"Updating Bluetooth Adapter State: newState={newState}, curState={BluetoothAdapterState}, connectWhenBluetoothEnabled={connectWhenBluetoothEnabled}");
            // The connect step runs only on an actual OFF-to-ON change. Repeated calls while
            // already ON do nothing.
            if (newState != BluetoothAdapterState)
            {
                Logger.Debug($"Bluetooth Adapter State has changed: newState={newState}, curState={BluetoothAdapterState}");
                BluetoothAdapterState = newState;
                if (connectWhenBluetoothEnabled && newState == BluetoothState.ON)
                {
                    await InitDeviceConnection();
                }
            }
        }

        public bool WaitForFiles(BluetoothDevice device)
        {
            return true;
        }

        /// <summary>
        /// Runs after the pairing target reports Bonded. If the device turns out not to be paired,
        /// the previous selection is restored by reconnecting to it. With no previous selection,
        /// the status becomes Disconnected.
        /// </summary>
        private void CompletePairingWithDevice()
        {
            if (_pairingToDevice == null)
            {
                Logger.Warning($"CompletePairingWithDevice() called, but _pairingToDevice is null");
                // This is reached only with no pairing target recorded. Disconnecting puts the
                // status and the saved selection into a known Disconnected state.
                DisconnectFromDevice();
            }
            else
            {
                if (!BluetoothDeviceService.IsDevicePaired(_pairingToDevice))
                {
                    Logger.Warning($"Pairing completed, but device is not paired: device={_pairingToDevice}");
                    if (_lastSelectedDevice == null)
                    {
                        // Cleared in memory only. It is persisted by the next save.
                        BluetoothDeviceState.LastSelectedDevice = null;
                        SetConnectionStatus(DeviceConnectionStatus.Disconnected);
                    }
                    else
                    {
                        // Return us to the state we were in before starting the pairing
                        // process, which requires connection back to the
                        // last selected device...
                        Logger.Information($"Re-connecting to previously selected device: {_lastSelectedDevice}");
                        // Runs on a pool thread because this is reached from an adapter event
                        // callback. Exceptions here are not observed.
                        Task.Run(async () => { await ConnectToPairedDevice(_lastSelectedDevice); });
                    }
                }
                else
                {
                    // Connect: It is important to note that this *might* fail if the
                    // stack is not *really* completely ready yet.
                    Task.Run(async () => { await ConnectToPairedDevice(_pairingToDevice); });
                }
            }
        }

        /// <summary>
        /// Connecting to the device that is already connected re-announces the status without
        /// reconnecting. Any other device first tears down the existing client.
        /// </summary>
        private async Task ConnectToPairedDevice(BluetoothDevice device)
        {
            Logger.Debug($"Connecting to *paired* device: {device} ...");
            if (IsDeviceConnected() && device.Equals(ConnectedDevice))
            {
                Logger.Debug($"Request to connect to already connected device={device}; skipping, but notifying FileTransferService");
                WaitForFiles(device);
                Messenger.Send(new BluetoothDeviceStatusMessage
                {
                    DeviceSelected = true,
                    DeviceConnected = true,
                    Device = device,
                    BluetoothEnabled = true
                });
            }
            else
            {
                if (_bluetoothClient != null)
                {
                    // DisconnectFromDevice also clears and saves the selection and broadcasts a
                    // disconnected status. Listeners therefore see a disconnect before the new
                    // connect.
                    DisconnectFromDevice();
                }

                // Discovery is cancelled before the client connects.
                BluetoothDeviceService.CancelDiscovery();

                Logger.Debug("Creating new bluetooth client ...");
                _bluetoothClient = BluetoothDeviceService.CreateBluetoothClient(device);
                // The selection is saved and the status set to Connected_Idle before the connect
                // is awaited. Listeners reading the status see Connected_Idle while the link is
                // still being made.
                BluetoothDeviceState.LastSelectedDevice = device;
                SaveBluetoothDeviceState();
                SetConnectionStatus(DeviceConnectionStatus.Connected_Idle);
                Logger.Debug("Starting bluetooth client connect process ...");
                try
                {
                    await _bluetoothClient.ConnectToDevice();
                }
                catch
                {
                    // A failed connect leaves the status Disconnected, so a later connect to this
                    // device is not skipped as already connected; the selection stays for that retry.
                    SetConnectionStatus(DeviceConnectionStatus.Disconnected);
                    throw;
                }

                Logger.Debug($"Calling WaitForFiles() for {device} ...");
                WaitForFiles(device);
                Messenger.Send(new BluetoothDeviceStatusMessage
                {
                    DeviceSelected = true,
                    DeviceConnected = true,
                    Device = device,
                    BluetoothEnabled = true
                });
            }
        }

        private void LoadBluetoothDeviceState()
        {
            // These are two separate keys: the device name alone, and the whole state as JSON.
            // Only the JSON is used. The name is just compared and logged when it differs.
            var lastConnectedDeviceStr = AppSettings.Get(DefaultValues.LastConnectedDevice, string.Empty);
            Logger.Debug($"Just read from AppSettings: lastConnectedDevice={lastConnectedDeviceStr}");
            var bluetoothDeviceStateStr = AppSettings.Get(DefaultValues.LastPairedDevicesKey, string.Empty);
            Logger.Debug($"Just read from AppSettings: bluetoothDeviceStateStr/lastPairedDevices={bluetoothDeviceStateStr}");
            if (!string.IsNullOrEmpty(bluetoothDeviceStateStr))
            {
                try
                {
                    // If deserialization throws, the state loaded earlier (or the constructor
                    // default) stays in place. An empty setting resets it to a fresh default
                    // instead.
                    BluetoothDeviceState = JsonConvert.DeserializeObject<BluetoothDeviceState>(bluetoothDeviceStateStr);
                    // Freshly loaded state matches storage, so it is not dirty.
                    BluetoothDeviceState.IsDirty = false;
                    Logger.Debug($"BluetoothDeviceState={BluetoothDeviceState}");
                    if (BluetoothDeviceState.LastSelectedDevice != null && lastConnectedDeviceStr != BluetoothDeviceState.LastSelectedDevice.Name)
                    {
                        Logger.Warning($"LastConnectedDevice != LastSelectedDevice ({lastConnectedDeviceStr} != {BluetoothDeviceState.LastSelectedDevice?.Name})");
                    }
                }
                catch (JsonException jex)
                {
                    Logger.Exception("JSON exception deserializing BluetoothDeviceState", jex);
                }
                catch (Exception ex)
                {
                    Logger.Exception("General exception deserializing BluetoothDeviceState", ex);
                }
            }
            else
            {
                BluetoothDeviceState = new BluetoothDeviceState { IsDirty = false };
            }
        }

        private void OnBluetoothConnectionSucceeded(BluetoothDevice device)
        {
            Logger.Debug($"Bluetooth connection succeeded reported for device={device}.");
            // Refreshes without saving; the save below covers it. The selection is then taken from
            // the refreshed list, so a connected device missing from that list ends up unselected.
            var curLastPaired = UpdatePairedBraviLin(false);
            if (curLastPaired == null || curLastPaired.Count < 1)
            {
                Logger.Error($"Connection succeeded, but no paired devices??? device={device}");
            }
            else
            {
                // IMPORTANT: Not taking into consideration if we have switched devices while disconnected...
                BluetoothDeviceState.LastSelectedDevice = BluetoothDeviceState.LastPairedDevices.FirstOrDefault(b => b.Equals(device));
                if (BluetoothDeviceState.LastSelectedDevice == null)
                {
                    Logger.Warning($"Did not find connected device in the paired devices list! device={device}");
                }
                SaveBluetoothDeviceState();
            }
        }

        private void OnBluetoothDisabled(object sender, EventArgs e)
        {
            // The guard makes the disabled messages go out once per ON-to-OFF change, even if the
            // event repeats.
            if (BluetoothAdapterState == BluetoothState.ON)
            {
                BluetoothAdapterState = BluetoothState.OFF;
                Messenger.Send(new BluetoothDisabledMessage());
                Messenger.Send(new BluetoothDeviceStatusMessage
                {
                    BluetoothEnabled = false
                });
            }
        }

        private void OnBluetoothEnabled(object sender, EventArgs e)
        {
            if (BluetoothAdapterState == BluetoothState.OFF)
            {
                BluetoothAdapterState = BluetoothState.ON;
                Messenger.Send(new BluetoothEnabledMessage());
                Messenger.Send(new BluetoothDeviceStatusMessage
                {
                    BluetoothEnabled = true
                });

                // New task is necessary to really stop blocking the OS thread
                Task.Run(async () => { await InitDeviceConnection(); });
            }
        }

        private void OnDeviceBondStateChanged(object sender, Tuple<BluetoothDevice, BluetoothBondState, BluetoothBondState> deviceWithStates)
        {
            Logger.Debug($"Bond state change registered for {deviceWithStates.Item1}: {deviceWithStates.Item2} ==> {deviceWithStates.Item3}");
            // Item2 is None and Item3 is Bonding. This is treated as a pairing failure whatever
            // the current status is.
            if (deviceWithStates.Item3 == BluetoothBondState.Bonding && deviceWithStates.Item2 == BluetoothBondState.None)
            {
                // Bonding went back to "None": pairing failed or the user cancelled the request.
                Logger.Debug($"Bond state for {deviceWithStates.Item1} is back to 'None'.  Looks like pairing failed. did the user cancel the request ?");
                Messenger.Send(new BluetoothConnectionFailedMessage
                {
                    BluetoothDeviceName = deviceWithStates.Item1.Name,
                    BluetoothError = new Exception("PairKeyInvalid")
                });
                SetConnectionStatus(DeviceConnectionStatus.Disconnected);
                // The cleared selection is persisted by the save inside
                // UpdatePairedBraviLin, but only while Bluetooth is enabled.
                BluetoothDeviceState.LastSelectedDevice = null;
                UpdatePairedBraviLin(true);
            }
            else if (GetConnectionStatus() == DeviceConnectionStatus.PairingToDevice && _pairingToDevice.Equals(deviceWithStates.Item1))
            {
                if (deviceWithStates.Item2 == BluetoothBondState.Bonded)
                {
                    // This will then call ConnectToDevice() ...
                    Logger.Debug("Device we are pairing with has bonded; complete the process...");
                    CompletePairingWithDevice();
                }
                else if (deviceWithStates.Item2 == BluetoothBondState.None) // Bonded => None...
                {
                    Logger.Debug($"Bond state for {deviceWithStates.Item1} is back to 'None'.  Looks like pairing failed.");

                    Messenger.Send(new BluetoothConnectionFailedMessage
                    {
                        BluetoothDeviceName = deviceWithStates.Item1.Name
                    });
                    SetConnectionStatus(DeviceConnectionStatus.Disconnected);
                    BluetoothDeviceState.LastSelectedDevice = null;
                    UpdatePairedBraviLin(true);
                }
                else
                {
                    Logger.Debug($"Device we are pairing with has not completed bonding yet. Ignoring...");
                }
            }
            else
            {
                // A vendor device that bonded without a pairing started by this manager. The
                // dialog flag ensures only one prompt is raised until OnResume resets it.
                if (deviceWithStates.Item2 == BluetoothBondState.Bonded && deviceWithStates.Item1.IsLANLADORDevice())
                {
                    Logger.Debug($"New LANLADOR device {deviceWithStates.Item1} was just paired.");
                    if (TrySetDialogShowingIfIdle())
                    {
                        Task.Run(async () =>
                        {
                            Messenger.Send(new UnsolicitedDevicePairedMessage
                            {
                                Device = deviceWithStates.Item1
                            });
                        });
                    }
                }
                else if (deviceWithStates.Item3 == BluetoothBondState.Bonded && deviceWithStates.Item2 == BluetoothBondState.None)
                {
                    Messenger.Send(new BluetoothDeviceStatusMessage
                    {
                        BluetoothEnabled = true,
                        PairingDeleted = true,
                        // Don't disconnect, just report the paired device that was removed...
                        Device = new BluetoothDevice { Name = deviceWithStates.Item1.Name, Address = deviceWithStates.Item1.Address }
                    });
                }
                else
                {
                    Logger.Debug($"Ignoring bond state change for {deviceWithStates.Item1}");
                }
            }
        }

        private void OnDeviceDiscovered(object sender, Tuple<BluetoothDevice, bool> deviceWithFinished)
        {
            if (deviceWithFinished.Item1 != null)
            {
                if (deviceWithFinished.Item1.IsLANLADORDevice())
                {
                    Console.WriteLine("DiscoveredLANLADORDevice:" + deviceWithFinished.ToString());
                    _deviceFoundAction?.Invoke(deviceWithFinished.Item1, false);
                    Messenger.Send(new DeviceDiscoveredMessage(deviceWithFinished.Item1));
                }
                else
                {
                    Console.WriteLine("DiscoveredDevice:" + deviceWithFinished.ToString());
                    if (deviceWithFinished.Item1 != null)
                    {
                        Logger.Debug($"Skipping non-LANLADOR device {deviceWithFinished.Item1.Name}:{deviceWithFinished.Item1.Address}");
                    }
                }
            }
            // The finished signal comes as a null device with true. The callback is then dropped,
            // so it runs at most once more after that.
            if (deviceWithFinished.Item2)
            {
                _deviceFoundAction?.Invoke(null, true);
                _deviceFoundAction = null;
            }
        }

        private void OnUnsolicitedDeviceConnected(UnsolicitedDeviceConnectionMessage msg)
        {
            Logger.Debug($"Unsolicited device connection received from: {msg.Device}");
        }

        private void RegisterMessageHandlers()
        {
            Messenger.Register<BluetoothConnectionSucceededMessage>(this, msg => OnBluetoothConnectionSucceeded(msg.Device));
            Messenger.Register<UnsolicitedDeviceConnectionMessage>(this, msg => OnUnsolicitedDeviceConnected(msg));
        }

        private void SaveBluetoothDeviceState()
        {
            // An empty name is stored when nothing is selected.
            var lastConnectedDeviceStr = BluetoothDeviceState.LastSelectedDevice?.Name ?? string.Empty;
            AppSettings.Set(DefaultValues.LastConnectedDevice, lastConnectedDeviceStr);
            Logger.Debug($"Just saved to AppSettings: lastConnectedDeviceStr={lastConnectedDeviceStr}");
            var bluetoothDeviceStateStr = JsonConvert.SerializeObject(BluetoothDeviceState);
            AppSettings.Set(DefaultValues.LastPairedDevicesKey, bluetoothDeviceStateStr);
            Logger.Debug($"Just saved to AppSettings: bluetoothDeviceStateStr/lastPairedDevices={bluetoothDeviceStateStr}");
            // The dirty flag is cleared only after both keys are written.
            BluetoothDeviceState.IsDirty = false;
        }

        private void StartPairingWithDevice(BluetoothDevice device)
        {
            // The previous status is kept so a failed pairing start can put it back.
            _prePairingState = SetConnectionStatus(DeviceConnectionStatus.PairingToDevice);
            // This snapshot lets CompletePairingWithDevice reconnect to the old device if the new
            // pairing does not take.
            _lastSelectedDevice = BluetoothDeviceState.LastSelectedDevice;
            _pairingToDevice = device;
            Logger.Debug($"Starting pairing with {device}, _prePairingState={_prePairingState}, _lastSelectedDevice={_lastSelectedDevice}");
            // This will cause a BluetoothBondState to change to 'Bonded' if it succeeds; see the code in
            // OnDeviceBondStateChanged() and its interaction with _pairingToDevice field:
            if (!BluetoothDeviceService.StartPairingWithDevice(device))
            {
                Logger.Warning($"Unable to start pairing with device: {device}");
                // Restore state...
                SetConnectionStatus(_prePairingState);
            }
        }

        private List<BluetoothDevice> UpdatePairedBraviLin(bool saveAfterUpdate = true)
        {
            try
            {
                // With Bluetooth off, the stored list is left as it was and is not saved.
                if (BluetoothDeviceService.IsBluetoothEnabled())
                {
                    var devices = BluetoothDeviceService.GetBluetoothDevices();
                    // The paired device list comes directly from the Bluetooth Adapter and holds
                    // devices of every kind, so we need to filter it.
                    BluetoothDeviceState.LastPairedDevices = devices.Where(d => d.IsLANLADORDevice()).ToList();
                    if (saveAfterUpdate)
                    {
                        SaveBluetoothDeviceState();
                    }
                }
            }
            catch
            {
                // Ignore all failures due to Bluetooth not enabled, General AND Interop exceptions
            }

            // If we have a null set (not empty), then ensure that we have an empty
            // paired list that is not null; this also keeps the
            // BluetoothDeviceUtils.DetectPairingChanges() logic consistent...
            if (BluetoothDeviceState.LastPairedDevices == null)
            {
                BluetoothDeviceState.LastPairedDevices = new List<BluetoothDevice>();
            }

            return BluetoothDeviceState.LastPairedDevices;
        }

        #endregion
    }
}
