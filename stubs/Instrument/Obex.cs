// Stands in for the Bluetooth instrument (FlexScan / FOCIS): builds the OBEX client packets it sends and reads the phone's replies.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace Instrument;

/// <summary>OBEX packets in the form the phone's ObexParser expects (docs/BLUETOOTH.md §3).</summary>
public static class ObexPackets
{
    public const byte Connect = 0x80;
    public const byte Disconnect = 0x81;
    public const byte Put = 0x02;
    public const byte PutFinal = 0x82;

    public const byte HiName = 0x01;
    public const byte HiBody = 0x48;
    public const byte HiEndOfBody = 0x49;
    public const byte HiLength = 0xC3;

    public const byte Continue = 0x90;
    public const byte Success = 0xA0;

    /// <summary>The largest packet the phone advertises (0x4000) and the most this instrument ever sends.</summary>
    public const int MaxPacket = 0x4000;

    /// <summary>CONNECT: OBEX 1.0, flags 0, max packet 0xFFFF (= ObexDefines.OBEX_CONNECT_REQUEST_MSG).</summary>
    public static byte[] ConnectRequest() => new byte[] { Connect, 0x00, 0x07, 0x10, 0x00, 0xFF, 0xFF };

    public static byte[] DisconnectRequest() => new byte[] { Disconnect, 0x00, 0x03 };

    /// <summary>
    /// First PUT of a file: exactly a Length header (C3 + u32) and then the Name header, so the Name HI sits at byte offset 8.
    /// Name header = 01, u16 length including its 3 header bytes, UTF-16BE characters, 00 00.
    /// </summary>
    public static byte[] NamePut(string name, uint size)
    {
        byte[] nameBytes = Encoding.BigEndianUnicode.GetBytes(name);
        int nameHeaderLength = 3 + nameBytes.Length + 2;
        int packetLength = 3 + 5 + nameHeaderLength;
        if (packetLength > MaxPacket)
        {
            throw new ArgumentException($"the name \"{name}\" is too long for one packet ({packetLength} > {MaxPacket} bytes)");
        }
        var packet = new byte[packetLength];
        packet[0] = Put;
        BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(1), (ushort)packetLength);
        packet[3] = HiLength;
        BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(4), size);
        packet[8] = HiName;
        BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(9), (ushort)nameHeaderLength);
        nameBytes.CopyTo(packet, 11);
        // the last two bytes stay 00 00 (the name's terminator)
        return packet;
    }

    /// <summary>
    /// A body packet: PUT 0x02 with one Body header (0x48), or the final PUT 0x82 with one End-of-Body header (0x49).
    /// The header starts at offset 3 and the data at offset 6, which is where the parser takes it from.
    /// </summary>
    public static byte[] BodyPut(ReadOnlySpan<byte> chunk, bool final)
    {
        int packetLength = 6 + chunk.Length;
        if (packetLength > MaxPacket)
        {
            throw new ArgumentException($"body chunk too large ({packetLength} > {MaxPacket} bytes)");
        }
        var packet = new byte[packetLength];
        packet[0] = final ? PutFinal : Put;
        BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(1), (ushort)packetLength);
        packet[3] = final ? HiEndOfBody : HiBody;
        BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)(3 + chunk.Length));
        chunk.CopyTo(packet.AsSpan(6));
        return packet;
    }

    /// <summary>Why the phone would drop this name (docs/BLUETOOTH.md §3.1 rule 2), or null when it is acceptable.</summary>
    public static string? NameProblem(string name)
    {
        string trimmed = name.Trim();
        if (!trimmed.Contains('.'))
        {
            return "it has no '.'";
        }
        if (Path.IsPathRooted(trimmed))
        {
            return "it is rooted";
        }
        if (trimmed.Split('/', '\\').Any(s => s.Trim() == ".."))
        {
            return "it has a '..' segment";
        }
        if (name.Contains('\0'))
        {
            return "it contains a NUL character (the parser stops the name there)";
        }
        return null;
    }

    public static string Hex(byte b) => b.ToString("X2");
}

/// <summary>The phone did not answer in time, hung up, or answered something unexpected.</summary>
public sealed class SessionException : Exception
{
    public SessionException(string message) : base(message) { }
}

/// <summary>One OBEX client session over the RFCOMM stand-in connection: one packet per write, then wait for the whole reply.</summary>
public sealed class ObexSession
{
    private readonly NetworkStream stream;
    private readonly TimeSpan timeout;

    public ObexSession(NetworkStream stream, TimeSpan timeout)
    {
        this.stream = stream;
        this.timeout = timeout;
    }

    /// <summary>Sends one packet in a single write and returns the phone's whole reply (at least 3 bytes).</summary>
    public async Task<byte[]> RequestAsync(byte[] packet, string what)
    {
        using var cts = new CancellationTokenSource(timeout);
        try
        {
            await stream.WriteAsync(packet, cts.Token);
            await stream.FlushAsync(cts.Token);

            var head = new byte[3];
            await stream.ReadExactlyAsync(head, cts.Token);
            int length = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(1));
            if (length < 3 || length > 0xFFFF)
            {
                throw new SessionException($"reply to {what} has an impossible length {length} (bytes {Hex(head)})");
            }
            var reply = new byte[length];
            head.CopyTo(reply, 0);
            if (length > 3)
            {
                await stream.ReadExactlyAsync(reply.AsMemory(3), cts.Token);
            }
            return reply;
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            throw new SessionException($"timeout: no complete reply to {what} within {timeout.TotalSeconds:0.###} s");
        }
        catch (EndOfStreamException)
        {
            throw new SessionException($"the phone hung up before replying to {what}");
        }
        catch (IOException e)
        {
            throw new SessionException($"connection lost during {what}: {e.InnerException?.Message ?? e.Message}");
        }
    }

    /// <summary>Like <see cref="RequestAsync"/>, and fails unless the reply's code is <paramref name="expected"/>.</summary>
    public async Task<byte[]> ExpectAsync(byte[] packet, string what, byte expected)
    {
        byte[] reply = await RequestAsync(packet, what);
        if (reply[0] != expected)
        {
            throw new SessionException($"unexpected reply to {what}: {Hex(reply)} (expected code {ObexPackets.Hex(expected)})");
        }
        return reply;
    }

    public static string Hex(byte[] bytes) =>
        string.Join(" ", bytes.Take(16).Select(b => b.ToString("X2"))) + (bytes.Length > 16 ? " …" : "");
}
