// Stands in for the Bluetooth instrument (FlexScan / FOCIS): connects to the phone's RFCOMM stand-in port and pushes files over OBEX.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Instrument;

const int DefaultPort = 47001;
const int BodyChunk = 2000;
const string Usage =
    "usage: Instrument [--port N] [--name \"FS300-1234\"] [--address 00:11:22:33:44:55] [--timeout SECONDS] <file>[=<name on the instrument>] ...\n" +
    "  --port     the phone's RFCOMM stand-in port (default: $CONDUITAPP_BLUETOOTH_PORT or 47001)\n" +
    "  --name     the instrument's Bluetooth name (default FS300-0A1B2C3D; FS…/FlexScan… = FlexScan, FOCIS… = FocisFlex)\n" +
    "  --address  the instrument's Bluetooth address (default 00:11:22:33:44:55)\n" +
    "  --timeout  how long to wait for each reply of the phone (default 10 s)\n" +
    "  file=JobA/Route1/trace1.sor sends the local file under that OBEX name (default: the file's own name)";

return await MainAsync(args);

async Task<int> MainAsync(string[] argv)
{
    int? port = null;
    string deviceName = "FS300-0A1B2C3D";
    string address = "00:11:22:33:44:55";
    double timeoutSeconds = 10;
    var files = new List<(string Path, string ObexName)>();

    for (int i = 0; i < argv.Length; i++)
    {
        string arg = argv[i];
        string? NextValue()
        {
            if (i + 1 >= argv.Length)
            {
                Console.Error.WriteLine($"error: {arg} needs a value");
                return null;
            }
            return argv[++i];
        }

        switch (arg)
        {
            case "-h":
            case "--help":
                Console.WriteLine(Usage);
                return 0;
            case "--port":
            {
                string? v = NextValue();
                if (v == null) return BadArgs(Usage);
                if (!int.TryParse(v, out int p) || p < 1 || p > 65535) return BadArgs($"error: bad port \"{v}\"");
                port = p;
                break;
            }
            case "--name":
            {
                string? v = NextValue();
                if (v == null) return BadArgs(Usage);
                deviceName = v;
                break;
            }
            case "--address":
            {
                string? v = NextValue();
                if (v == null) return BadArgs(Usage);
                address = v;
                break;
            }
            case "--timeout":
            {
                string? v = NextValue();
                if (v == null) return BadArgs(Usage);
                if (!double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double t) || t <= 0)
                    return BadArgs($"error: bad timeout \"{v}\"");
                timeoutSeconds = t;
                break;
            }
            default:
                if (arg.StartsWith("--", StringComparison.Ordinal))
                {
                    return BadArgs($"error: unknown option {arg}\n{Usage}");
                }
                // "path=name": the whole argument wins if it is an existing file (paths may contain '=').
                string path = arg, obexName;
                int eq = arg.IndexOf('=');
                if (!File.Exists(arg) && eq >= 0)
                {
                    path = arg[..eq];
                    obexName = arg[(eq + 1)..];
                    if (obexName.Length == 0) return BadArgs($"error: empty name after '=' in \"{arg}\"");
                }
                else
                {
                    obexName = Path.GetFileName(path);
                }
                if (!File.Exists(path)) return BadArgs($"error: no such file: {path}");
                files.Add((path, obexName));
                break;
        }
    }

    if (files.Count == 0) return BadArgs($"error: no files given\n{Usage}");
    if (deviceName.IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0 || address.IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0)
        return BadArgs("error: --name and --address must not contain tabs or line breaks");

    if (port == null)
    {
        string? env = Environment.GetEnvironmentVariable("CONDUITAPP_BLUETOOTH_PORT");
        if (string.IsNullOrWhiteSpace(env))
        {
            port = DefaultPort;
        }
        else if (int.TryParse(env, out int p) && p >= 1 && p <= 65535)
        {
            port = p;
        }
        else
        {
            return BadArgs($"error: CONDUITAPP_BLUETOOTH_PORT=\"{env}\" is not a port");
        }
    }

    foreach (var (path, obexName) in files)
    {
        long size = new FileInfo(path).Length;
        if (size > uint.MaxValue) return BadArgs($"error: {path} is too large for the OBEX Length header ({size} bytes)");
        try
        {
            ObexPackets.NamePut(obexName, 0);
        }
        catch (ArgumentException e)
        {
            return BadArgs($"error: {e.Message}");
        }
        string? problem = ObexPackets.NameProblem(obexName);
        if (problem != null)
        {
            Console.Error.WriteLine($"warning: the phone will not keep \"{obexName}\": {problem}");
        }
    }

    var timeout = TimeSpan.FromSeconds(timeoutSeconds);
    using var client = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
    try
    {
        using var cts = new CancellationTokenSource(timeout);
        await client.ConnectAsync(IPAddress.Loopback, port.Value, cts.Token);
    }
    catch (OperationCanceledException)
    {
        return Fail($"error: timeout connecting to 127.0.0.1:{port} after {timeoutSeconds:0.###} s");
    }
    catch (SocketException e)
    {
        return Fail($"error: cannot connect to 127.0.0.1:{port}: {e.Message} (is the phone listening?)");
    }

    NetworkStream stream = client.GetStream();
    try
    {
        // The stand-in radio's handshake: one line naming the device; after it the connection carries raw RFCOMM bytes.
        byte[] nameLine = Encoding.UTF8.GetBytes($"{deviceName}\t{address}\n");
        await stream.WriteAsync(nameLine);
        Console.WriteLine($"connected to 127.0.0.1:{port} as \"{deviceName}\" ({address})");

        var session = new ObexSession(stream, timeout);

        byte[] connectReply = await session.ExpectAsync(ObexPackets.ConnectRequest(), "CONNECT", ObexPackets.Success);
        string connectInfo = connectReply.Length >= 7
            ? $"OBEX {connectReply[3] >> 4}.{connectReply[3] & 0xF}, max packet 0x{(connectReply[5] << 8) | connectReply[6]:X4}"
            : "short reply";
        Console.WriteLine($"CONNECT -> {ObexSession.Hex(connectReply)} ({connectInfo})");

        foreach (var (path, obexName) in files)
        {
            byte[] content = await File.ReadAllBytesAsync(path);
            var codes = new List<string>();

            byte[] reply = await session.ExpectAsync(ObexPackets.NamePut(obexName, (uint)content.Length), $"PUT name \"{obexName}\"", ObexPackets.Continue);
            codes.Add(ObexPackets.Hex(reply[0]));

            int offset = 0;
            int packets = 1;
            while (true)
            {
                int n = Math.Min(BodyChunk, content.Length - offset);
                bool final = offset + n >= content.Length;
                byte[] packet = ObexPackets.BodyPut(content.AsSpan(offset, n), final);
                string what = final ? $"final PUT of \"{obexName}\"" : $"PUT body of \"{obexName}\" at byte {offset}";
                reply = await session.ExpectAsync(packet, what, final ? ObexPackets.Success : ObexPackets.Continue);
                codes.Add(ObexPackets.Hex(reply[0]));
                packets++;
                offset += n;
                if (final) break;
            }
            Console.WriteLine($"sent {path} as \"{obexName}\" ({content.Length} bytes, {packets} PUT packets), replies {string.Join(" ", codes)}");
        }

        byte[] disconnectReply = await session.ExpectAsync(ObexPackets.DisconnectRequest(), "DISCONNECT", ObexPackets.Success);
        Console.WriteLine($"DISCONNECT -> {ObexSession.Hex(disconnectReply)}");
    }
    catch (SessionException e)
    {
        return Fail($"error: {e.Message}");
    }
    catch (IOException e)
    {
        return Fail($"error: connection lost: {e.InnerException?.Message ?? e.Message}");
    }

    // Hang up: FIN to the phone so its socket read ends.
    try
    {
        client.Client.Shutdown(SocketShutdown.Both);
    }
    catch (SocketException)
    {
    }
    client.Close();
    Console.WriteLine("disconnected");
    return 0;
}

// The session failed (no phone, timeout, hang-up, unexpected reply): exit code 1.
static int Fail(string message)
{
    Console.Error.WriteLine(message);
    return 1;
}

// Bad command line or files: exit code 2.
static int BadArgs(string message)
{
    Console.Error.WriteLine(message);
    return 2;
}
