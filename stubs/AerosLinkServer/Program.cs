// Stand-in for the aeRos sign-in service and drive: starts the server on 127.0.0.1 and logs one line per request.
//
//   dotnet run --project stubs/AerosLinkServer -- [--accounts <seed.json>] [--drive <folder>]
//       [--token-lifetime <seconds>] [--min-version <x.y.z>] [--urls <url>]
//
// The app's auth base is <url>/auth/ and its drive base <url>/drive/ (default url http://127.0.0.1:5080).
using AerosLinkServer;

var options = ServerOptions.Parse(args, out var hostArgs);
if (options.ShowHelp)
{
    Console.WriteLine(ServerOptions.Usage);
    return 0;
}

if (options.Error != null)
{
    Console.Error.WriteLine("AerosLinkServer: " + options.Error);
    Console.Error.WriteLine(ServerOptions.Usage);
    return 2;
}

var accounts = new AccountStore();
if (options.AccountsFile != null)
{
    try
    {
        accounts.LoadSeed(options.AccountsFile);
    }
    catch (InvalidOperationException e)
    {
        Console.Error.WriteLine("AerosLinkServer: " + e.Message);
        return 2;
    }
}

var driveRoot = Path.GetFullPath(options.DriveFolder);
Directory.CreateDirectory(driveRoot);

var tokens = new TokenService(options.TokenLifetime, accounts);
var drive = new DriveEndpoints(driveRoot, tokens);

var builder = WebApplication.CreateBuilder(hostArgs);
builder.Logging.ClearProviders();
builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
{
    // Loopback only, unless --urls (or ASPNETCORE_URLS) says otherwise.
    builder.WebHost.UseUrls(ServerOptions.DefaultUrl);
}

builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 1L << 30);

var app = builder.Build();

// One line per request: method, path, status.
app.Use(async (ctx, next) =>
{
    try
    {
        await next(ctx);
    }
    catch (Exception e) when (!ctx.Response.HasStarted)
    {
        Console.WriteLine($"error in {ctx.Request.Method} {ctx.Request.Path}: {e}");
        ctx.Response.Clear();
        ctx.Response.StatusCode = StatusCodes.Status500InternalServerError;
        await ctx.Response.WriteAsJsonAsync(new { result = false, message = "Internal error: " + e.Message });
    }
    finally
    {
        Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} {ctx.Response.StatusCode}");
    }
});

AuthEndpoints.Map(app, accounts, tokens, options);
drive.Map(app);

Console.WriteLine($"aeRos stand-in: {accounts.All().Count} account(s), drive folder {driveRoot}, " +
                  $"token lifetime {options.TokenLifetime.TotalSeconds:0.###} s, minimum app version {options.MinVersionText}");
foreach (var account in accounts.All())
{
    Console.WriteLine($"  {account.Email}: organizations [{string.Join(", ", account.Organizations.Select(o => $"{o.Id} \"{o.Name}\" ({o.FolderType})"))}]" +
                      (account.AdminRoles.Count > 0 ? $", admin roles [{string.Join(", ", account.AdminRoles)}]" : ""));
}

app.Run();
return 0;
