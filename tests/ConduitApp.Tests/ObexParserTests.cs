using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LANLADOR.AppKit.BraviLin;
using LANLADOR.AppKit.BTClassic.Interfaces;
using LANLADOR.AppKit.BTClassic.Messages;
using Xunit;

namespace ConduitApp.Tests
{
    [Collection("App")]
    public class ObexParserTests
    {
        private readonly string root;

        public ObexParserTests(AppFixture app)
        {
            root = app.DataFolder;
        }

        [Fact]
        public void ReceivesTheSmallFileOfTheSpec()
        {
            var name = Encoding.BigEndianUnicode.GetBytes("test.json").Concat(new byte[] { 0, 0 }).ToArray();
            var stream = new InstrumentStream(
                ObexDefines.OBEX_CONNECT_REQUEST_MSG,
                Packet(0x02, new byte[] { 0xC3, 0, 0, 0, 7 }.Concat(Header(0x01, name))),
                Packet(0x82, Header(0x49, Encoding.ASCII.GetBytes("{\"a\":1}"))),
                new byte[] { 0x81, 0x00, 0x03 });
            var offloaded = new List<FileOffloadedMessage>();

            new ObexParser(stream, (s, m) => offloaded.Add(m), (s, m) => { });

            Assert.Equal(new[] { "A0 00 07 10 00 40 00", "90 00 03", "A0 00 03", "A0 00 03" }, stream.Replies.Select(Convert.ToHexString).Select(Spaced));
            var file = Assert.Single(offloaded);
            Assert.Equal("test.json", file.FileName);
            Assert.Equal("{\"a\":1}", File.ReadAllText(Path.Combine(root, "test.json")));
        }

        [Fact]
        public void ReceivesAPacketWhoseLengthBytesAreAbove0x7F()
        {
            var body = Enumerable.Range(0, 0x90).Select(i => (byte)i).ToArray();
            var name = Encoding.BigEndianUnicode.GetBytes("Job/Route/trace.SOR").Concat(new byte[] { 0, 0 }).ToArray();
            var stream = new InstrumentStream(
                Packet(0x02, new byte[] { 0xC3, 0, 0, 0, 0x90 }.Concat(Header(0x01, name))),
                Packet(0x82, Header(0x49, body)));
            var offloaded = new List<FileOffloadedMessage>();

            new ObexParser(stream, (s, m) => offloaded.Add(m), (s, m) => { });

            Assert.Equal("Job/Route/trace.sor", Assert.Single(offloaded).FileName);
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(root, "Job", "Route", "trace.sor")));
        }

        private static string Spaced(string hex) => string.Join(" ", Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)));

        private static byte[] Header(byte id, byte[] value) => new[] { id, (byte)((value.Length + 3) >> 8), (byte)(value.Length + 3) }.Concat(value).ToArray();

        private static byte[] Packet(byte opCode, IEnumerable<byte> headers)
        {
            var rest = headers.ToArray();
            return new[] { opCode, (byte)((rest.Length + 3) >> 8), (byte)(rest.Length + 3) }.Concat(rest).ToArray();
        }

        /// <summary>
        /// Plays the instrument: hands over one packet per read once the previous one was answered,
        /// and hangs up after the last answer.
        /// </summary>
        private class InstrumentStream : IBluetoothStream
        {
            private readonly Queue<byte[]> packets;
            private int sent;

            public InstrumentStream(params byte[][] packets) : base(true)
            {
                this.packets = new Queue<byte[]>(packets);
            }

            public List<byte[]> Replies { get; } = new List<byte[]>();

            public override bool IsOpen => packets.Count > 0 || Replies.Count < sent;

            public override bool CanBeRead => IsOpen;

            public override byte[] ReadAllBytes()
            {
                if (Replies.Count < sent || packets.Count == 0)
                {
                    return new byte[0];
                }
                sent++;
                return packets.Dequeue();
            }

            public override void Write(byte[] ToWrite) => Replies.Add(ToWrite);

            public override byte ReadByte() => throw new NotSupportedException();
            public override string ReadExisting() => throw new NotSupportedException();
            public override void Write(string ToWrite) => throw new NotSupportedException();
            public override void WriteByte(byte ToWrite) => throw new NotSupportedException();
            public override void Open() { }
            public override void Close() { }
            public override void Dispose() { }
        }
    }
}
