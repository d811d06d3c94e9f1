// Stand-in for Android.Bluetooth.BluetoothServerSocket: accepts instruments from the shared RFCOMM port, one per Accept.
using System;
using System.IO;
using System.Threading;

namespace Android.Bluetooth
{
    public sealed class BluetoothServerSocket : Java.Lang.Object, IDisposable
    {
        private readonly RfcommPort port;
        private readonly CancellationTokenSource closed = new CancellationTokenSource();

        internal BluetoothServerSocket(RfcommPort port)
        {
            this.port = port;
        }

        /// <summary>
        /// Blocks until an instrument connects and returns its connected socket. Connections that
        /// arrive while the radio is off are hung up and the wait goes on. Throws IOException once
        /// this server socket is closed.
        /// </summary>
        public BluetoothSocket Accept()
        {
            while (true)
            {
                RfcommPort.Incoming incoming;
                try
                {
                    incoming = port.Take(closed.Token);
                }
                catch (OperationCanceledException)
                {
                    throw new IOException("bt socket closed");
                }

                BluetoothAdapter adapter = BluetoothAdapter.Instance;
                if (!adapter.IsEnabled)
                {
                    Console.WriteLine($"Bluetooth: radio off, hung up on {incoming.Name} ({incoming.Address})");
                    incoming.Client.Dispose();
                    continue;
                }

                BluetoothDevice device = adapter.DeviceFor(incoming.Address, incoming.Name);
                Console.WriteLine($"Bluetooth: {device.Name} ({device.Address}) connected over RFCOMM");
                return new BluetoothSocket(device, incoming.Client);
            }
        }

        /// <summary>Stops this server socket (a blocked Accept throws); the shared port keeps listening.</summary>
        public void Close()
        {
            closed.Cancel();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
