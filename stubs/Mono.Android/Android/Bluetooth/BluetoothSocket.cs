// Stand-in for Android.Bluetooth.BluetoothSocket: a connected RFCOMM link, carried by the instrument's TCP connection.
using System;
using System.IO;
using System.Net.Sockets;

namespace Android.Bluetooth
{
    /// <summary>
    /// InputStream.Read blocks until bytes arrive and returns what came (up to the count asked); when
    /// the instrument hangs up it returns 0, IsConnected becomes false and the link is closed. Reads
    /// and writes on a closed link throw IOException.
    /// </summary>
    public sealed class BluetoothSocket : Java.Lang.Object, IDisposable
    {
        private readonly object closeLock = new object();
        private readonly TcpClient client;
        private readonly NetworkStream network;
        private volatile bool connected = true;
        private volatile bool closed;

        internal BluetoothSocket(BluetoothDevice remoteDevice, TcpClient client)
        {
            RemoteDevice = remoteDevice;
            this.client = client;
            network = client.GetStream();
            InputStream = new LinkStream(this, true);
            OutputStream = new LinkStream(this, false);
            BluetoothAdapter.Instance.Track(this, true);
        }

        public BluetoothDevice RemoteDevice { get; }

        public bool IsConnected => connected;

        public Stream InputStream { get; }

        public Stream OutputStream { get; }

        /// <summary>An accepted socket is already connected; a closed one cannot connect again (IOException).</summary>
        public void Connect()
        {
            // Android's Connect opens an RFCOMM link and blocks until it is up; this one opens
            // nothing and only throws once the link has been closed.
            if (!connected)
            {
                throw new IOException("bt socket closed");
            }
        }

        public void Close()
        {
            lock (closeLock)
            {
                if (closed)
                {
                    return;
                }

                closed = true;
                connected = false;
            }

            client.Dispose();
            BluetoothAdapter.Instance.Track(this, false);
        }

        public void Dispose()
        {
            Close();
        }

        private int Read(Span<byte> buffer)
        {
            if (closed)
            {
                throw new IOException("bt socket closed");
            }

            int count;
            try
            {
                count = network.Read(buffer);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                bool wasClosed = closed;
                Close();
                throw new IOException(wasClosed ? "bt socket closed" : "bt connection lost: " + e.Message, e);
            }

            if (count == 0 && buffer.Length > 0)
            {
                if (closed)
                {
                    // Closed here (the app, or the radio switched off) while the read was waiting.
                    throw new IOException("bt socket closed");
                }

                Console.WriteLine($"Bluetooth: {RemoteDevice.Name} ({RemoteDevice.Address}) hung up");
                Close();
            }

            return count;
        }

        private void Write(ReadOnlySpan<byte> buffer)
        {
            if (closed)
            {
                throw new IOException("bt socket closed");
            }

            try
            {
                network.Write(buffer);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                bool wasClosed = closed;
                Close();
                throw new IOException(wasClosed ? "bt socket closed" : "bt connection lost: " + e.Message, e);
            }
        }

        /// <summary>
        /// One half of the link: reads for the input stream, writes for the output one; closing
        /// either closes the link, as on Android.
        /// </summary>
        private sealed class LinkStream : Stream
        {
            private readonly BluetoothSocket socket;
            private readonly bool reads;

            public LinkStream(BluetoothSocket socket, bool reads)
            {
                this.socket = socket;
                this.reads = reads;
            }

            public override bool CanRead => reads && !socket.closed;
            public override bool CanSeek => false;
            public override bool CanWrite => !reads && !socket.closed;
            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                ValidateBufferArguments(buffer, offset, count);
                return Read(buffer.AsSpan(offset, count));
            }

            public override int Read(Span<byte> buffer) => reads ? socket.Read(buffer) : throw new NotSupportedException();

            public override void Write(byte[] buffer, int offset, int count)
            {
                ValidateBufferArguments(buffer, offset, count);
                Write(buffer.AsSpan(offset, count));
            }

            public override void Write(ReadOnlySpan<byte> buffer)
            {
                if (reads)
                {
                    throw new NotSupportedException();
                }
                socket.Write(buffer);
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                socket.Close();
                base.Dispose(disposing);
            }
        }
    }
}
