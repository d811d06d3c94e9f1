using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppKit.BTClassic.Enums;

namespace LANLADOR.AppKit.BTClassic.Abstracts
{
    /// <summary>
    /// Interface for the different Bluetooth Device Services implementations
    /// </summary>
    public interface IBluetoothDeviceService
    {
        /// <summary>
        /// Raised when the Bluetooth adapter was disabled
        /// </summary>
        event EventHandler BluetoothDisabled;

        /// <summary>
        /// Raised when the Bluetooth adapter was enabled
        /// </summary>
        event EventHandler BluetoothEnabled;
        
        /// <summary>
        /// Raised when the pairing state changes: new state is second argument and old state is third
        /// </summary>
        event EventHandler<Tuple<BluetoothDevice, BluetoothBondState, BluetoothBondState>> DeviceBondStateChanged;

        /// <summary>
        /// Raised when a new device is discovered during the scan
        /// </summary>
        event EventHandler<Tuple<BluetoothDevice,bool>> DeviceDiscovered;

        /// <summary>
        /// Determines whether a device discovery is currently going on
        /// </summary>
        bool IsDiscovering { get; }

        /// <summary>
        /// Determines whether pairing is supported on OS level
        /// </summary>
        bool SupportsPairing { get; }

        /// <summary>
        /// Cancel the device discovery scan
        /// </summary>
        void CancelDiscovery();

        /// <summary>
        /// Creates the connection handler for a BluetoothDevice
        /// </summary>
        BluetoothClient CreateBluetoothClient(BluetoothDevice aFBluetoothDevice);

        /// <summary>
        /// Deletes the pairing of a device
        /// </summary>
        /// <param name="deviceName">Name of the device</param>
        void DeletePairedDevice(string deviceName);

        /// <summary>
        /// Disable the Bluetooth adapter
        /// </summary>
        void DisableBluetooth();

        /// <summary>
        /// Starts the device discovery scan
        /// </summary>
        void DiscoverDevices();

        /// <summary>
        /// Finds a paired device by name
        /// </summary>
        /// <param name="name">Name of the device looked for</param>
        /// <returns>BluetoothDevice if found or null</returns>
        Task<BluetoothDevice> FindPairedDevice(string name);

        /// <summary>
        /// Returns the paired devices
        /// </summary>
        /// <returns>List of paired BluetoothDevices</returns>
        List<BluetoothDevice> GetBluetoothDevices();

        /// <summary>
        /// Determines whether the bluetooth adapter is enabled
        /// </summary>
        bool IsBluetoothEnabled();

        /// <summary>
        /// Determines whether a BluetoothDevice is paired
        /// </summary>
        /// <param name="afDevice">Device to test</param>
        /// <returns>Whether the device is paired</returns>
        bool IsDevicePaired(BluetoothDevice afDevice);

        /// <summary>
        /// Starts the pairing process with a device
        /// </summary>
        /// <param name="afDevice">Device to pair</param>
        /// <returns>True if pairing was initiated successfully</returns>
        bool StartPairingWithDevice(BluetoothDevice afDevice);
    }
}
