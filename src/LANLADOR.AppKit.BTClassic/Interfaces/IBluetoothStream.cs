/*
 * Declares the abstract Bluetooth stream and the device manager contract. The stream is a
 * disposable serial-communication base that carries a device name. The manager covers connection
 * status, connecting and disconnecting, BraviLin discovery and paired listing, pause and resume,
 * adapter state and pairing deletion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppKit.BTClassic.Enums;
using LANLADOR.AppKit.Core.Interfaces.DataAbstractions;

namespace LANLADOR.AppKit.BTClassic.Interfaces
{
    public abstract class IBluetoothStream : ISerialCom, IDisposable
    {
        /// <summary>
        /// Passes the endianness flag straight to the ISerialCom base constructor.
        /// </summary>
        public IBluetoothStream(bool Endianness) : base(Endianness)
        {

        }

        public string BluetoothDeviceName
        {
            get;set;
        }

        // dispose stream
        public abstract void Dispose();
    }

    public interface IBluetoothDeviceManager
    {
        BluetoothDeviceManager.DeviceConnectionStatus ConnectionStatus { get; }

        bool IsDeviceConnected();
        bool IsDeviceSelected();

        string ConnectedDeviceName { get; }
        Abstracts.BluetoothDevice ConnectedDevice { get; }

        Task InitDeviceConnection();

        void DisconnectFromDevice();

        void OnPause();

        void OnResume();

        bool WaitForFiles(Abstracts.BluetoothDevice device);

        void DiscoverBraviLin(Action<Abstracts.BluetoothDevice, bool> deviceFoundAction);

        void CancelDiscovery();

        Task ConnectToDevice(Abstracts.BluetoothDevice device);

        Task<List<Abstracts.BluetoothDevice>> GetPairedBraviLin();

        bool IsDiscovering { get; }

        BluetoothState BluetoothAdapterState { get; }

        bool IsBluetoothEnabled();

        /// <summary>
        /// With no argument, connectWhenBluetoothEnabled is false.
        /// </summary>
        void UpdateBluetoothAdapterState(bool connectWhenBluetoothEnabled = false);

        void DeletePairedDevice(Abstracts.BluetoothDevice device);

    }
}
