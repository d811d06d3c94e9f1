// Stand-in for the aeRos sign-in service and drive: the JWTs it hands out (HMAC key made at start) and their checking.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;

namespace AerosLinkServer;

/// <summary>Who a valid token belongs to, and the organization ids it was issued with.</summary>
public sealed record Session(Account Account, IReadOnlyList<string> OrganizationIds);

public sealed class TokenService
{
    public const string Issuer = "aeros-stand-in";
    public const string AerosClaim = "aeros";

    private readonly SymmetricSecurityKey _key = new(RandomNumberGenerator.GetBytes(32));
    private readonly TimeSpan _lifetime;
    private readonly AccountStore _accounts;

    public TokenService(TimeSpan lifetime, AccountStore accounts)
    {
        _lifetime = lifetime;
        _accounts = accounts;
    }

    /// <summary>
    /// The JSON the app deserializes into AerosLinkUserDto: the names are those of its
    /// [JsonProperty] attributes (and camelCase for the organizations).
    /// </summary>
    public static string AerosClaimJson(Account account) => JsonSerializer.Serialize(new
    {
        email = account.Email,
        userUuid = account.UserUuid,
        aerosToken = account.AerosToken,
        adminRoles = account.AdminRoles,
        organizations = account.Organizations.Select(o => new { id = o.Id, name = o.Name, folderType = o.FolderType }),
    });

    /// <summary>
    /// A signed JWT with sub, iss, iat, nbf, exp and the claim "aeros". The claim is written as a
    /// JSON object inside the payload (so the whole payload also reads as AerosLinkAccountDto);
    /// JwtSecurityToken.Claims gives it back as one claim whose value is that object's JSON text.
    /// </summary>
    public string Issue(Account account)
    {
        var now = DateTime.UtcNow;
        // exp is whole seconds: round up, so a token lives at least the lifetime asked for
        // (truncating would leave a 1-second token only a fraction of a second).
        var expires = DateTimeOffset.FromUnixTimeSeconds(
            (long)Math.Ceiling((now + _lifetime - DateTime.UnixEpoch).TotalSeconds)).UtcDateTime;
        var descriptor = new SecurityTokenDescriptor
        {
            Issuer = Issuer,
            Subject = new ClaimsIdentity(new[]
            {
                new Claim(JwtRegisteredClaimNames.Sub, account.UserUuid!),
                new Claim(AerosClaim, AerosClaimJson(account), JsonClaimValueTypes.Json),
            }),
            IssuedAt = now,
            NotBefore = now,
            Expires = expires,
            SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256),
        };

        return new JwtSecurityTokenHandler().CreateEncodedJwt(descriptor);
    }

    /// <summary>
    /// Reads "Authorization: Bearer &lt;jwt&gt;" and checks signature, issuer and expiry (no clock
    /// skew). Null when missing, invalid, expired, or when the account has been deleted since.
    /// </summary>
    public Session? Authenticate(HttpRequest request, out string failure)
    {
        string header = request.Headers.Authorization.ToString();
        const string scheme = "Bearer ";
        if (string.IsNullOrWhiteSpace(header) || !header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
        {
            failure = "missing bearer token";
            return null;
        }

        var raw = header.Substring(scheme.Length).Trim();
        var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
        try
        {
            handler.ValidateToken(raw, new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = Issuer,
                ValidateAudience = false,
                ValidateLifetime = true,
                RequireExpirationTime = true,
                ClockSkew = TimeSpan.Zero,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = _key,
            }, out var validated);

            var jwt = (JwtSecurityToken)validated;
            var account = _accounts.FindByUuid(jwt.Subject);
            if (account == null)
            {
                failure = "the account of this token no longer exists";
                return null;
            }

            var orgIds = new List<string>();
            var aeros = jwt.Claims.FirstOrDefault(c => c.Type == AerosClaim)?.Value;
            if (aeros != null)
            {
                using var doc = JsonDocument.Parse(aeros);
                if (doc.RootElement.TryGetProperty("organizations", out var orgs) && orgs.ValueKind == JsonValueKind.Array)
                {
                    foreach (var org in orgs.EnumerateArray())
                    {
                        if (org.TryGetProperty("id", out var id) && id.ValueKind == JsonValueKind.String)
                            orgIds.Add(id.GetString()!);
                    }
                }
            }

            failure = "";
            return new Session(account, orgIds);
        }
        catch (SecurityTokenExpiredException)
        {
            failure = "token expired";
            return null;
        }
        catch (Exception e) when (e is SecurityTokenException or ArgumentException or JsonException)
        {
            failure = "invalid token";
            return null;
        }
    }
}
