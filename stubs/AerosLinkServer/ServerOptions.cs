// Stand-in for the aeRos sign-in service and drive: its own command-line arguments (the rest go to ASP.NET Core).
namespace AerosLinkServer;

/// <summary>
/// The stand-in's own arguments. Everything it does not know (for example <c>--urls</c>) is handed
/// on to the ASP.NET Core host untouched.
/// </summary>
public sealed class ServerOptions
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public const string Usage =
        "usage: dotnet run --project stubs/AerosLinkServer -- [--accounts <seed.json>] [--drive <folder>]\n" +
        "           [--token-lifetime <seconds>] [--min-version <x.y.z>] [--urls <url>]\n" +
        "  --accounts        JSON file with the accounts to start with: [{\"email\", \"password\", \"firstName\",\n" +
        "                    \"lastName\", \"adminRoles\": [..], \"organizations\": [{\"id\", \"name\", \"folderType\"}]}]\n" +
        "                    (without it there are no accounts until one signs up)\n" +
        "  --drive           folder that holds the drive's files (default: ./drive, created if missing)\n" +
        "  --token-lifetime  lifetime of the JWTs handed out, in seconds (default 3600)\n" +
        "  --min-version     lowest app version auth/version accepts (default 1.0.0)\n" +
        "  --urls            where to listen (default " + DefaultUrl + ")";

    public string? AccountsFile { get; private set; }

    public string DriveFolder { get; private set; } = "drive";

    public TimeSpan TokenLifetime { get; private set; } = TimeSpan.FromSeconds(3600);

    public Version MinVersion { get; private set; } = VersionText.Parse("1.0.0")!;

    public string MinVersionText { get; private set; } = "1.0.0";

    public bool ShowHelp { get; private set; }

    /// <summary>Set when the command line is wrong; the program prints it and stops.</summary>
    public string? Error { get; private set; }

    /// <summary>
    /// Takes out the stand-in's arguments (<c>--name value</c> or <c>--name=value</c>) and returns
    /// the others in <paramref name="hostArgs"/>.
    /// </summary>
    public static ServerOptions Parse(string[] args, out string[] hostArgs)
    {
        var options = new ServerOptions();
        var rest = new List<string>();

        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            if (arg is "-h" or "--help" or "-?")
            {
                options.ShowHelp = true;
                continue;
            }

            string name = arg;
            string? value = null;
            var eq = arg.IndexOf('=');
            if (arg.StartsWith("--", StringComparison.Ordinal) && eq > 2)
            {
                name = arg.Substring(0, eq);
                value = arg.Substring(eq + 1);
            }

            if (name is not ("--accounts" or "--drive" or "--token-lifetime" or "--min-version"))
            {
                rest.Add(arg);
                continue;
            }

            if (value == null)
            {
                if (i + 1 >= args.Length)
                {
                    options.Error ??= $"{name} needs a value";
                    continue;
                }

                value = args[++i];
            }

            switch (name)
            {
                case "--accounts":
                    options.AccountsFile = value;
                    break;
                case "--drive":
                    options.DriveFolder = value;
                    break;
                case "--token-lifetime":
                    if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds) && seconds > 0)
                        options.TokenLifetime = TimeSpan.FromSeconds(seconds);
                    else
                        options.Error ??= $"--token-lifetime wants a positive number of seconds, not '{value}'";
                    break;
                case "--min-version":
                    var parsed = VersionText.Parse(value);
                    if (parsed != null)
                    {
                        options.MinVersion = parsed;
                        options.MinVersionText = value;
                    }
                    else
                    {
                        options.Error ??= $"--min-version wants a version such as 1.2.3, not '{value}'";
                    }
                    break;
            }
        }

        hostArgs = rest.ToArray();
        return options;
    }
}

/// <summary>Reads app versions such as "1.2", "1.2.3", "v1.2.3-beta" or "1.2.3 (45)".</summary>
public static class VersionText
{
    public static Version? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        var s = text.Trim();
        if (s.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            s = s.Substring(1);

        // Keep the leading "digits and dots" part.
        var end = 0;
        while (end < s.Length && (char.IsAsciiDigit(s[end]) || s[end] == '.'))
            end++;
        var parts = s.Substring(0, end).Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts.Length > 4)
            return null;

        var numbers = new int[Math.Max(parts.Length, 2)];
        for (var i = 0; i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out numbers[i]))
                return null;
        }

        // Missing parts count as 0, so "1.2" equals "1.2.0".
        return new Version(numbers[0], numbers[1], numbers.Length > 2 ? numbers[2] : 0, numbers.Length > 3 ? numbers[3] : 0);
    }
}
