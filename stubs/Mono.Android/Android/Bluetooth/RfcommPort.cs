// Stand-in for the RFCOMM channel of the radio: one process-wide TCP listener on 127.0.0.1 (port from CONDUITAPP_BLUETOOTH_PORT) where instruments connect.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    /// <summary>
    /// Listens once per process and never stops, so the app may close and reopen its server socket
    /// after every connection. Each instrument first sends one ASCII line "name\taddress\n"; after
    /// that line the connection is its RFCOMM byte stream. Connections that have said who they are
    /// wait here until a BluetoothServerSocket accepts them.
    /// </summary>
    internal sealed class RfcommPort
    {
        public const string Variable = "CONDUITAPP_BLUETOOTH_PORT";
        public const int DefaultPort = 47001;

        private const int MaxHelloBytes = 1024;
        private const int HelloTimeoutMillis = 10000;

        private static readonly object OpenLock = new object();
        private static RfcommPort shared;

        private readonly TcpListener listener;
        private readonly BlockingCollection<Incoming> ready = new BlockingCollection<Incoming>();

        private RfcommPort(TcpListener listener)
        {
            this.listener = listener;
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// The shared listener, started on first use. If the port cannot be taken this waits a second
        /// (the app retries at once, in a loop) and throws IOException.
        /// </summary>
        public static RfcommPort Open()
        {
            lock (OpenLock)
            {
                if (shared != null)
                {
                    return shared;
                }

                int port = ReadPort();
                var listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    AllowRebindAfterRestart(listener.Server);
                    listener.Start();
                }
                catch (SocketException e)
                {
                    listener.Server.Dispose();
                    Console.Error.WriteLine($"Bluetooth: cannot listen for RFCOMM on 127.0.0.1:{port}: {e.Message}");
                    Thread.Sleep(1000);
                    throw new IOException($"RFCOMM listen on 127.0.0.1:{port} failed: {e.Message}", e);
                }

                shared = new RfcommPort(listener);
                new Thread(shared.AcceptLoop) { Name = "RFCOMM listener", IsBackground = true }.Start();
                Console.WriteLine($"Bluetooth: RFCOMM server on 127.0.0.1:{shared.Port}");
                return shared;
            }
        }

        /// <summary>
        /// SO_REUSEADDR only, so a restarted app can listen again while old connections linger in
        /// TIME_WAIT. .NET's ReuseAddress option also sets SO_REUSEPORT on Linux, which would let a
        /// second app process listen on the same port and take some of its instruments; hence the raw
        /// option (Linux: SOL_SOCKET = 1, SO_REUSEADDR = 2).
        /// </summary>
        private static void AllowRebindAfterRestart(Socket socket)
        {
            if (OperatingSystem.IsLinux())
            {
                socket.SetRawSocketOption(1, 2, BitConverter.GetBytes(1));
            }
        }

        /// <summary>The next instrument that has said who it is; blocks until there is one or the token is cancelled.</summary>
        public Incoming Take(CancellationToken cancel) => ready.Take(cancel);

        private static int ReadPort()
        {
            string text = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(text))
            {
                return DefaultPort;
            }

            if (int.TryParse(text, out int port) && port >= 0 && port <= 65535)
            {
                return port;
            }

            Console.Error.WriteLine($"Bluetooth: {Variable}=\"{text}\" is not a port; using {DefaultPort}");
            return DefaultPort;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine($"Bluetooth: RFCOMM accept failed: {e.Message}");
                    Thread.Sleep(100);
                    continue;
                }

                Task.Run(() => ReadHello(client));
            }
        }

        private void ReadHello(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = HelloTimeoutMillis;
                var line = new MemoryStream();
                while (true)
                {
                    // One byte at a time, so nothing after the line is taken from the RFCOMM stream.
                    int b = stream.ReadByte();
                    if (b < 0)
                    {
                        throw new IOException("hung up before saying who it is");
                    }

                    if (b == '\n')
                    {
                        break;
                    }

                    if (line.Length >= MaxHelloBytes)
                    {
                        throw new IOException("first line too long");
                    }

                    line.WriteByte((byte)b);
                }

                stream.ReadTimeout = Timeout.Infinite;
                string hello = Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                string[] parts = hello.Split('\t');
                if (parts.Length != 2)
                {
                    throw new IOException($"first line \"{hello}\" is not \"<name>\\t<address>\"");
                }

                // Checks the address now, so Accept never meets a bad one.
                BluetoothAdapter.Instance.DeviceFor(parts[1], parts[0]);
                ready.Add(new Incoming(client, parts[0], parts[1]));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Bluetooth: RFCOMM connection dropped: {e.Message}");
                client.Dispose();
            }
        }

        /// <summary>A connection whose first line has been read.</summary>
        public sealed class Incoming
        {
            public Incoming(TcpClient client, string name, string address)
            {
                Client = client;
                Name = name;
                Address = address;
            }

            public TcpClient Client { get; }
            public string Name { get; }
            public string Address { get; }
        }
    }
}
