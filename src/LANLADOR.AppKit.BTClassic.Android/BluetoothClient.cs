using System;
using System.Linq;
using System.Threading.Tasks;
using LANLADOR.AppKit.BTClassic.Messages;
using Android.Bluetooth;
using Android.Content;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.BTClassic.Abstracts;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Essentials;
using Exception = System.Exception;
using String = System.String;

namespace LANLADOR.AppKit.BTClassic.Android

{
    /// <summary>
    /// Android-side client for one classic Bluetooth device, holding both the shared device model
    /// and the platform device it wraps.
    /// </summary>
    public class BluetoothClient : AppKit.BTClassic.Abstracts.BluetoothClient
    {
        private readonly global::Android.Bluetooth.BluetoothDevice _bluetoothDevice;
        private readonly AppKit.BTClassic.Abstracts.BluetoothDevice _device;
        private readonly ILogger _logger;

        private readonly IMessenger _messenger;
        private BluetoothSocket _socket;
        /// <summary>
        /// Passed on as the connection time bound in the success message; no timer in this class
        /// waits on it.
        /// </summary>
        private const int BT_CONNECTION_TIMEOUT_SHORT = 3000;

        public BluetoothClient(AppKit.BTClassic.Abstracts.BluetoothDevice device, global::Android.Bluetooth.BluetoothDevice bluetoothDevice)
        {
            _device = device;
            _bluetoothDevice = bluetoothDevice;
            _logger = Bootloader.Logger;
            _messenger = Bootloader.Messenger;
        }

        public override Task ConnectToDevice()
        {
            _logger.Information($"Attempting to connect to BluetoothDevice {_bluetoothDevice.Name}:{_bluetoothDevice.Address}",
                GetType(), nameof(ConnectToDevice));

            // A socket left from an earlier attempt is closed first so that a new attempt starts
            // from no open streams.
            if (_socket != null)
                CloseSocket();

            // An unbonded device never reaches the success message: this call only starts pairing,
            // and the caller has to call again once the bond exists.
            if (_bluetoothDevice.BondState != Bond.Bonded)
            {
                // Initiate bonding.
                _logger.Debug($"Bluetooth device {_device} is not paired yet.  Initiating bonding process...", GetType(),
                    nameof(ConnectToDevice));

                // This is a call to a synchronous method.  It will return true if the attempt to start
                // the bonding (pairing) process succeeds.  It will NOT return true if the connection is
                // successful, i.e. if pairing is complete.
                var pairOk = _bluetoothDevice.CreateBond();

                if (pairOk == false)
                    // Still not paired, so we return without attempting to connect via the socket.
                    _logger.Error($"Error starting bonding/pairing for device {_device}.", GetType(), nameof(ConnectToDevice));

                // Completes whether or not pairing started, so a failed start is only logged and the
                // caller is not told.
                return Task.CompletedTask;
            }

            // A bonded device is announced as connected straight away; no socket is opened here,
            // so _socket stays null on this path.
            _messenger.Send(new BluetoothConnectionSucceededMessage()
                {
                    BluetoothDeviceName = _device.Name,
                    Device = _device,
                    ConnectionTimeLessThanMs = BT_CONNECTION_TIMEOUT_SHORT
                });

            return Task.CompletedTask;

        }

        

        /// <summary>
        ///     Closes the connection to the device.
        /// </summary>
        public override void DisconnectFromDevice()
        {
            // Errors while closing are logged rather than thrown, so disconnecting never fails for
            // the caller.
            try
            {
                CloseSocket();
            }
            catch (Exception exc)
            {
                _logger.Exception("Error trying to disconnect from device", exc, GetType(), "DisconnectFromDevice");
            }
        }

        private void CloseSocket()
        {
            // Streams are closed before the socket, and each step is null-conditional, so calling
            // this with no socket does nothing.
            _socket?.InputStream?.Close();
            _socket?.OutputStream?.Close();
            _socket?.Close();
            _socket = null;
        }
    }
}
