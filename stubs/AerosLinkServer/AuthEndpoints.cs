// Stand-in for the aeRos sign-in service and drive: the sign-in service under auth/ (login, signup, resetPassword, deleteAeRosLinkUser, version).
using System.Text.Json;

namespace AerosLinkServer;

public static class AuthEndpoints
{
    /// <summary>DefaultValues.AEROSLINK_VERSION_CHECK_APP_NAME in the app.</summary>
    public const string AppName = "flexscan_app";

    public static void Map(WebApplication app, AccountStore accounts, TokenService tokens, ServerOptions options)
    {
        // POST auth/login {email, password} -> 200 text/plain <jwt> | 401 JSON.
        app.MapPost("/auth/login", async (HttpContext ctx) =>
        {
            var body = await Body.ReadAsync(ctx.Request);
            if (body == null)
                return Body.BadJson();

            var account = accounts.FindByEmail(body.Get("email"));
            if (account == null || account.Password != (body.Get("password") ?? ""))
                return Results.Json(new { message = "Invalid email or password" }, statusCode: StatusCodes.Status401Unauthorized);

            return Results.Text(tokens.Issue(account), "text/plain; charset=utf-8");
        });

        // POST auth/signup {email, password, firstName, lastName} -> 200 AerosLinkSignUpResponse | 400 {"body": "{\"message\": ...}"}.
        // The messages carry the words AerosLinkAccountService.PrettifyErrorMessage looks for:
        // "email is invalid", "first name", "last name", "email already exists".
        app.MapPost("/auth/signup", async (HttpContext ctx) =>
        {
            var body = await Body.ReadAsync(ctx.Request);
            if (body == null)
                return SignupError("The request body is not valid JSON");

            var email = body.Get("email")?.Trim();
            var password = body.Get("password");
            var firstName = body.Get("firstName")?.Trim();
            var lastName = body.Get("lastName")?.Trim();

            if (string.IsNullOrEmpty(email) || !LooksLikeEmail(email))
                return SignupError("The email is invalid");
            if (string.IsNullOrEmpty(firstName))
                return SignupError("The first name is required");
            if (string.IsNullOrEmpty(lastName))
                return SignupError("The last name is required");
            if (string.IsNullOrEmpty(password))
                return SignupError("A password is required");

            var account = new Account
            {
                Email = email,
                Password = password,
                FirstName = firstName,
                LastName = lastName,
                Status = "InvitationPending",
                // Its own personal folder, as every seeded account has.
                Organizations = { new Organization { Id = Guid.NewGuid().ToString("N"), Name = "Personal Folder", FolderType = "Personal" } },
            };
            if (!accounts.TryAdd(account))
                return SignupError("An account with this email already exists");

            Console.WriteLine($"signed up {email} ({firstName} {lastName})");
            return Results.Json(new
            {
                firstName = account.FirstName,
                lastName = account.LastName,
                status = account.Status,
                username = account.Email,
                email = account.Email,
                roles = Array.Empty<string>(),
                createdAt = account.CreatedAt,
                props = new { },
            });
        });

        // POST auth/resetPassword {email} -> 200 ReplyData {result, message}.
        app.MapPost("/auth/resetPassword", async (HttpContext ctx) =>
        {
            var body = await Body.ReadAsync(ctx.Request);
            if (body == null)
                return Body.BadJson();

            var email = body.Get("email")?.Trim();
            var account = accounts.FindByEmail(email);
            if (account == null)
                return Results.Json(new { result = false, message = "No account with this email" });

            Console.WriteLine($"reset mail to {account.Email}");
            return Results.Json(new { result = true, message = "A password reset e-mail has been sent" });
        });

        // DELETE auth/deleteAeRosLinkUser (Bearer) -> 200 {result: true} | 400 ORGS_ARE_SET / USER_IS_ADMIN | 401.
        app.MapDelete("/auth/deleteAeRosLinkUser", (HttpContext ctx) =>
        {
            var session = tokens.Authenticate(ctx.Request, out var failure);
            if (session == null)
                return Unauthorized(failure);

            var account = session.Account;
            var sharedOrgs = account.Organizations.Where(o => !o.IsPersonal).ToList();
            if (sharedOrgs.Count > 0)
            {
                return Results.Json(new
                {
                    result = false,
                    code = "ORGS_ARE_SET",
                    message = "ORGS_ARE_SET: leave these organizations before deleting the account: " + string.Join(", ", sharedOrgs.Select(o => o.Name)),
                }, statusCode: StatusCodes.Status400BadRequest);
            }

            if (account.AdminRoles.Count > 0)
            {
                return Results.Json(new
                {
                    result = false,
                    code = "USER_IS_ADMIN",
                    message = "USER_IS_ADMIN: an administrator account cannot be deleted",
                }, statusCode: StatusCodes.Status400BadRequest);
            }

            accounts.Remove(account);
            Console.WriteLine($"deleted account {account.Email}");
            return Results.Json(new { result = true, message = "Account deleted" });
        });

        // POST auth/version {"appVersion": {"appname", "version"}} -> 200 {result: true} | 426.
        app.MapPost("/auth/version", async (HttpContext ctx) =>
        {
            var body = await Body.ReadAsync(ctx.Request);
            if (body == null)
                return Body.BadJson();

            string? appName = null, versionText = null;
            if (body.Json is { ValueKind: JsonValueKind.Object } root &&
                root.TryGetProperty("appVersion", out var appVersion) && appVersion.ValueKind == JsonValueKind.Object)
            {
                appName = Body.String(appVersion, "appname");
                versionText = Body.String(appVersion, "version");
            }

            var version = VersionText.Parse(versionText);
            if (!string.Equals(appName, AppName, StringComparison.Ordinal) || version == null || version < options.MinVersion)
            {
                return Results.Json(new
                {
                    result = false,
                    message = $"App {appName ?? "(none)"} version {versionText ?? "(none)"} is not supported; {AppName} {options.MinVersionText} or later is required",
                }, statusCode: StatusCodes.Status426UpgradeRequired);
            }

            return Results.Json(new { result = true, message = "Version supported" });
        });
    }

    public static IResult Unauthorized(string why)
    {
        return new UnauthorizedJson(why);
    }

    private static IResult SignupError(string message)
    {
        // The app parses "body" as a JSON string of its own and reads its "message".
        return Results.Json(new
        {
            statusCode = 400,
            body = JsonSerializer.Serialize(new { message }),
        }, statusCode: StatusCodes.Status400BadRequest);
    }

    private static bool LooksLikeEmail(string email)
    {
        var at = email.IndexOf('@');
        return at > 0 && at == email.LastIndexOf('@') && email.IndexOf('.', at) > at + 1 &&
               !email.EndsWith('.') && !email.Any(char.IsWhiteSpace);
    }

    /// <summary>401 with a JSON message and a WWW-Authenticate: Bearer header.</summary>
    private sealed class UnauthorizedJson(string why) : IResult
    {
        public Task ExecuteAsync(HttpContext httpContext)
        {
            httpContext.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
            return Results.Json(new { message = "Unauthorized: " + why }, statusCode: StatusCodes.Status401Unauthorized)
                .ExecuteAsync(httpContext);
        }
    }
}

/// <summary>A request body read as JSON (or as a form, for hand-made requests).</summary>
public sealed class Body
{
    private readonly Dictionary<string, string?> _form;

    private Body(JsonElement? json, Dictionary<string, string?> form)
    {
        Json = json;
        _form = form;
    }

    public JsonElement? Json { get; }

    /// <summary>A top-level string field (names compared case-insensitively, as Newtonsoft does).</summary>
    public string? Get(string name)
    {
        if (Json is { ValueKind: JsonValueKind.Object } obj)
            return String(obj, name);
        return _form.TryGetValue(name, out var v) ? v : null;
    }

    public static string? String(JsonElement obj, string name)
    {
        foreach (var p in obj.EnumerateObject())
        {
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                return p.Value.ValueKind switch
                {
                    JsonValueKind.String => p.Value.GetString(),
                    JsonValueKind.Null => null,
                    _ => p.Value.GetRawText(),
                };
        }

        return null;
    }

    /// <summary>Null when the body is neither JSON nor a form. An empty body reads as {}.</summary>
    public static async Task<Body?> ReadAsync(HttpRequest request)
    {
        if (request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            return new Body(null, form.ToDictionary(kv => kv.Key, kv => (string?)kv.Value.ToString(), StringComparer.OrdinalIgnoreCase));
        }

        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text))
            return new Body(null, new Dictionary<string, string?>());

        try
        {
            using var doc = JsonDocument.Parse(text);
            return new Body(doc.RootElement.Clone(), new Dictionary<string, string?>());
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static IResult BadJson() =>
        Results.Json(new { result = false, message = "The request body is not valid JSON" }, statusCode: StatusCodes.Status400BadRequest);
}
