/*
 * Adapts an Android Bluetooth socket to the app's IBluetoothStream. Reads come from the socket's
 * input stream through one shared 2048-byte buffer, writes go to its output stream, and strings
 * pass through ASCII. A socket that is already connected is usable right after construction;
 * otherwise Open connects it and captures both streams. Close releases the socket and sets the
 * socket and stream fields to null.
 */
using System.IO;

namespace LANLADOR.ConduitApp.Droid.Services.BluetoothClassic
{
    public class BluetoothStream : LANLADOR.AppKit.BTClassic.Interfaces.IBluetoothStream
    {
        /// <summary>
        /// Caps each ReadAllBytes or ReadExisting call at 2048 bytes; a longer message needs
        /// several calls.
        /// </summary>
        private const int BufferSize = 2048;
        private Android.Bluetooth.BluetoothSocket UnderlyingSocket; 
        private Stream InputStream;
        private Stream OutputStream;
        /// <summary>
        /// Shared by ReadAllBytes and ReadExisting; both return trimmed copies, so a later read
        /// does not change earlier results.
        /// </summary>
        private readonly byte[] ReadBuffer = new byte[BufferSize];

        /// <summary>
        /// Streams are taken only from a connected socket; for an unconnected one they stay null
        /// until Open.
        /// </summary>
        public BluetoothStream(Android.Bluetooth.BluetoothSocket underlyingSocket, string BluetoothDeviceName, bool Endianness) : base(Endianness)
        {
            this.BluetoothDeviceName = BluetoothDeviceName;
            UnderlyingSocket = underlyingSocket;
            if (UnderlyingSocket.IsConnected)
            {
                InputStream = UnderlyingSocket.InputStream;
                OutputStream = UnderlyingSocket.OutputStream;
            }
        }

        /// <summary>
        /// False until the input stream has been captured by the constructor or by Open.
        /// </summary>
        public override bool CanBeRead
        {
            get
            {
                return InputStream != null && InputStream.CanRead;
            }
        }

        public override bool IsOpen
        {
            get
            {
                return UnderlyingSocket != null && UnderlyingSocket.IsConnected;
            }
        }

        public override void Close()
        {
            // The streams are closed only on a connected socket, but the socket is released
            // either way; UnderlyingSocket then becomes null, so IsOpen reports false and Open throws.
            if (this.IsOpen)
            {
                UnderlyingSocket.InputStream.Close();
                UnderlyingSocket.OutputStream.Close();
            }
            UnderlyingSocket?.Dispose();
            UnderlyingSocket = null;
            InputStream = null;
            OutputStream = null;
        }

        public override void Dispose()
        {
            try
            {
                // Any exception from Close is discarded, so Dispose itself does not throw.
                Close();
            }
            catch { } //returns error if no connection
        }

        public override void Open()
        {
            // Connect blocks until the connection succeeds or throws; the streams are captured
            // only after it returns.
            UnderlyingSocket.Connect();
            InputStream = UnderlyingSocket.InputStream;
            OutputStream = UnderlyingSocket.OutputStream;
        }

        public override byte[] ReadAllBytes()
        {
            // A single Read that blocks until some data arrives; if 5 bytes are waiting, bytesRead
            // is 5 and the method returns a 5-byte array.
            int bytesRead = InputStream.Read(ReadBuffer, 0, BufferSize);
            byte[] finalBuffer = new byte[bytesRead];
            System.Buffer.BlockCopy(ReadBuffer, 0, finalBuffer, 0, bytesRead);
            return finalBuffer;
        }

        public override byte ReadByte()
        {
            // The -1 end-of-stream value throws, as reading past the end of a ByteArrayIReader does.
            int value = InputStream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return (byte)value;
        }

        public override string ReadExisting()
        {
            int bytesRead = InputStream.Read(ReadBuffer, 0, BufferSize);
            byte[] finalBuffer = new byte[bytesRead];
            System.Buffer.BlockCopy(ReadBuffer, 0, finalBuffer, 0, bytesRead);
            // ASCII decoding turns any byte above 127 into '?', so a received 0xC3 comes back as
            // '?'.
            return System.Text.Encoding.ASCII.GetString(finalBuffer);
        }

        public override void Write(string ToWrite)
        {
            // Characters outside ASCII are sent as the '?' byte, so "é" goes out as one byte 0x3F.
            OutputStream.Write(System.Text.Encoding.ASCII.GetBytes(ToWrite));
        }

        public override void Write(byte[] ToWrite)
        {
            OutputStream.Write(ToWrite);
        }

        public override void WriteByte(byte ToWrite)
        {
            // Wraps the byte in a one-element array so it goes through the same array Write as the
            // other overloads.
            OutputStream.Write(new byte[] { ToWrite });
        }
    }
}
