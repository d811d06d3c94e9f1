// Stand-in for Android.Bluetooth.BluetoothAdapter: the phone's radio, its devices (from the CONDUITAPP_BLUETOOTH_DEVICES file), discovery, bonds, on/off and the RFCOMM server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Bluetooth
{
    /// <summary>
    /// The radio. It knows one BluetoothDevice object per address: the devices listed in the JSON file
    /// that CONDUITAPP_BLUETOOTH_DEVICES names (array of {"name", "address", "bonded"}), plus any device
    /// met later (GetRemoteDevice, an instrument connecting). Broadcasts go out on the main thread.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ActionRequestDiscoverable = "android.bluetooth.adapter.action.REQUEST_DISCOVERABLE";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
        public const string ExtraPreviousState = "android.bluetooth.adapter.extra.PREVIOUS_STATE";
        public const string ExtraDiscoverableDuration = "android.bluetooth.adapter.extra.DISCOVERABLE_DURATION";

        /// <summary>Time between the broadcasts of one discovery run, and between Bonding and Bonded.</summary>
        private const long StepMillis = 100;

        private static readonly Lazy<BluetoothAdapter> instance = new Lazy<BluetoothAdapter>(() => new BluetoothAdapter());
        private static readonly Regex AddressPattern = new Regex("^[0-9A-F]{2}(:[0-9A-F]{2}){5}$");

        private readonly object gate = new object();
        private readonly Dictionary<string, BluetoothDevice> devices = new Dictionary<string, BluetoothDevice>();
        private readonly List<BluetoothDevice> bonded = new List<BluetoothDevice>();
        private readonly HashSet<BluetoothSocket> liveSockets = new HashSet<BluetoothSocket>();
        private bool enabled = true;
        private bool discovering;
        private int discoveryRun;

        private BluetoothAdapter()
        {
            string path = Environment.GetEnvironmentVariable(DevicesFile.Variable);
            List<BluetoothDevice> listed = ReadDevicesFile() ?? new List<BluetoothDevice>();
            if (string.IsNullOrEmpty(path))
            {
                Console.WriteLine($"Bluetooth: no devices ({DevicesFile.Variable} is not set)");
            }
            else if (!File.Exists(path))
            {
                Console.WriteLine($"Bluetooth: no devices ({path} does not exist)");
            }
            else
            {
                Console.WriteLine($"Bluetooth: {listed.Count} device(s) from {path}, {bonded.Count} bonded");
            }
        }

        internal static BluetoothAdapter Instance => instance.Value;

        public bool IsEnabled
        {
            get
            {
                lock (gate)
                {
                    return enabled;
                }
            }
        }

        public bool IsDiscovering
        {
            get
            {
                lock (gate)
                {
                    return discovering;
                }
            }
        }

        /// <summary>The bonded devices, in bonding order (empty while the radio is off, as on Android).</summary>
        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (gate)
                {
                    return enabled ? bonded.ToList() : new List<BluetoothDevice>();
                }
            }
        }

        /// <summary>
        /// Switches the radio off or on (the user's switch): IsEnabled flips and ACTION_STATE_CHANGED
        /// (ExtraState, ExtraPreviousState = State.On/State.Off) goes out on the main thread. Off also
        /// stops discovery and cuts open RFCOMM connections. No change, no broadcast.
        /// </summary>
        public static void SetRadioEnabled(bool on)
        {
            Instance.SetEnabled(on);
        }

        /// <summary>
        /// Starts a discovery run (false while the radio is off). IsDiscovering is true until the run
        /// ends. On the main thread: ACTION_DISCOVERY_STARTED, one ACTION_FOUND (ExtraDevice) for each
        /// device of the devices file that is not bonded, ACTION_DISCOVERY_FINISHED. The file is read
        /// again for each run, so devices added to it are found; bonds made here are kept.
        /// </summary>
        public bool StartDiscovery()
        {
            List<BluetoothDevice> found;
            int run;
            lock (gate)
            {
                if (!enabled)
                {
                    return false;
                }

                List<BluetoothDevice> listed = ReadDevicesFile() ?? devices.Values.ToList();
                found = listed.Where(d => d.BondState == Bond.None).ToList();
                run = ++discoveryRun;
                discovering = true;
            }

            Broadcasts.Post(() =>
            {
                if (IsRunCurrent(run))
                {
                    Broadcasts.Deliver(new Intent(ActionDiscoveryStarted));
                }
            });

            for (int i = 0; i < found.Count; i++)
            {
                BluetoothDevice device = found[i];
                Broadcasts.Post(() =>
                {
                    if (IsRunCurrent(run))
                    {
                        Broadcasts.Deliver(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
                    }
                }, StepMillis * (i + 1));
            }

            Broadcasts.Post(() =>
            {
                lock (gate)
                {
                    if (!discovering || run != discoveryRun)
                    {
                        return;
                    }

                    discovering = false;
                }

                Broadcasts.Deliver(new Intent(ActionDiscoveryFinished));
            }, StepMillis * (found.Count + 1));

            return true;
        }

        /// <summary>Stops a running discovery: its remaining broadcasts (FINISHED included) do not go out.</summary>
        public bool CancelDiscovery()
        {
            lock (gate)
            {
                if (discovering)
                {
                    discovering = false;
                    discoveryRun++;
                }

                return enabled;
            }
        }

        /// <summary>The device with that address (the same object every time; a new, unnamed one if unknown).</summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            return DeviceFor(address, null);
        }

        /// <summary>
        /// An RFCOMM server socket: instruments reach it on 127.0.0.1 at the TCP port that
        /// CONDUITAPP_BLUETOOTH_PORT names (default 47001). The name and UUID are not checked.
        /// </summary>
        public BluetoothServerSocket ListenUsingRfcommWithServiceRecord(string name, Java.Util.UUID uuid)
        {
            return new BluetoothServerSocket(RfcommPort.Open());
        }

        /// <summary>Switches the radio off, as SetRadioEnabled(false) does.</summary>
        public bool Disable()
        {
            SetEnabled(false);
            return true;
        }

        internal BluetoothDevice DeviceFor(string address, string name)
        {
            string key = NormalizeAddress(address);
            if (key == null)
            {
                throw new ArgumentException($"{address} is not a valid Bluetooth address");
            }

            lock (gate)
            {
                if (devices.TryGetValue(key, out BluetoothDevice known))
                {
                    if (string.IsNullOrEmpty(known.Name) && !string.IsNullOrEmpty(name))
                    {
                        known.Name = name;
                    }

                    return known;
                }

                var device = new BluetoothDevice(key, string.IsNullOrEmpty(name) ? null : name);
                devices.Add(key, device);
                return device;
            }
        }

        internal bool CreateBond(BluetoothDevice device)
        {
            lock (gate)
            {
                if (!enabled || device.BondState != Bond.None)
                {
                    return false;
                }

                device.BondState = Bond.Bonding;
            }

            Broadcasts.Post(() => Broadcasts.Deliver(BondIntent(device, Bond.Bonding, Bond.None)));
            Broadcasts.Post(() =>
            {
                Bond result;
                lock (gate)
                {
                    if (device.BondState != Bond.Bonding)
                    {
                        return;
                    }

                    result = enabled ? Bond.Bonded : Bond.None;
                    device.BondState = result;
                    if (result == Bond.Bonded && !bonded.Contains(device))
                    {
                        bonded.Add(device);
                    }
                }

                Broadcasts.Deliver(BondIntent(device, result, Bond.Bonding));
            }, StepMillis);

            return true;
        }

        internal bool RemoveBond(BluetoothDevice device)
        {
            lock (gate)
            {
                if (!enabled || device.BondState != Bond.Bonded)
                {
                    return false;
                }

                device.BondState = Bond.None;
                bonded.Remove(device);
            }

            Broadcasts.Post(() => Broadcasts.Deliver(BondIntent(device, Bond.None, Bond.Bonded)));
            return true;
        }

        internal void Track(BluetoothSocket socket, bool open)
        {
            lock (gate)
            {
                if (open)
                {
                    liveSockets.Add(socket);
                }
                else
                {
                    liveSockets.Remove(socket);
                }
            }
        }

        private void SetEnabled(bool on)
        {
            BluetoothSocket[] cut = Array.Empty<BluetoothSocket>();
            lock (gate)
            {
                if (enabled == on)
                {
                    return;
                }

                enabled = on;
                if (!on)
                {
                    discovering = false;
                    discoveryRun++;
                    cut = liveSockets.ToArray();
                }
            }

            Console.WriteLine($"Bluetooth: radio {(on ? "on" : "off")}");
            foreach (BluetoothSocket socket in cut)
            {
                socket.Close();
            }

            State now = on ? State.On : State.Off;
            State before = on ? State.Off : State.On;
            Broadcasts.Send(new Intent(ActionStateChanged)
                .PutExtra(ExtraState, (int)now)
                .PutExtra(ExtraPreviousState, (int)before));
        }

        private bool IsRunCurrent(int run)
        {
            lock (gate)
            {
                return discovering && run == discoveryRun;
            }
        }

        private static Intent BondIntent(BluetoothDevice device, Bond now, Bond before)
        {
            return new Intent(BluetoothDevice.ActionBondStateChanged)
                .PutExtra(BluetoothDevice.ExtraDevice, device)
                .PutExtra(BluetoothDevice.ExtraBondState, (int)now)
                .PutExtra(BluetoothDevice.ExtraPreviousBondState, (int)before);
        }

        /// <summary>
        /// Reads the devices file and merges it into the known devices: new addresses become devices
        /// (bonded if the file says so); known ones keep their bond state and take the file's name.
        /// Returns the devices the file lists (empty when it is unset or missing), or null when the
        /// file cannot be read (the caller keeps what it knew).
        /// </summary>
        private List<BluetoothDevice> ReadDevicesFile()
        {
            List<DevicesFile.Entry> entries = DevicesFile.Read();
            if (entries == null)
            {
                return null;
            }

            var listed = new List<BluetoothDevice>();
            lock (gate)
            {
                foreach (DevicesFile.Entry entry in entries)
                {
                    if (entry == null)
                    {
                        continue;
                    }

                    string key = NormalizeAddress(entry.Address);
                    if (key == null)
                    {
                        Console.Error.WriteLine($"Bluetooth: devices file: \"{entry.Address}\" is not a valid address; skipped");
                        continue;
                    }

                    if (devices.TryGetValue(key, out BluetoothDevice device))
                    {
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            device.Name = entry.Name;
                        }
                    }
                    else
                    {
                        device = new BluetoothDevice(key, string.IsNullOrEmpty(entry.Name) ? null : entry.Name);
                        devices.Add(key, device);
                        if (entry.Bonded)
                        {
                            device.BondState = Bond.Bonded;
                            bonded.Add(device);
                        }
                    }

                    if (!listed.Contains(device))
                    {
                        listed.Add(device);
                    }
                }
            }

            return listed;
        }

        private static string NormalizeAddress(string address)
        {
            string key = address?.Trim().ToUpperInvariant();
            return key != null && AddressPattern.IsMatch(key) ? key : null;
        }
    }
}
