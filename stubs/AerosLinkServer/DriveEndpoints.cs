// Stand-in for the aeRos sign-in service and drive: the drive under drive/ (api/userFolders and WebDAV PROPFIND/MKCOL/PUT/GET/DELETE on a folder).
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace AerosLinkServer;

/// <summary>
/// drive/&lt;orgId&gt;/a/b.sor in a URL is &lt;drive folder&gt;/&lt;orgId&gt;/a/b.sor on disk. Every
/// request needs a valid Bearer JWT, and its first path segment must be one of the token's
/// organization ids. A "&lt;folder&gt;/.dir" counts as present for every existing folder (the app
/// checks folders that way).
/// </summary>
public sealed class DriveEndpoints
{
    private const string Prefix = "/drive";
    private const string DirMarker = ".dir";
    private static readonly XNamespace Dav = "DAV:";
    private static readonly string[] WebDavMethods = { "PROPFIND", "MKCOL", "PUT", "GET", "HEAD", "DELETE", "OPTIONS" };

    private readonly string _root;
    private readonly TokenService _tokens;

    public DriveEndpoints(string root, TokenService tokens)
    {
        _root = root;
        _tokens = tokens;
    }

    public void Map(WebApplication app)
    {
        // GET drive/api/userFolders (Bearer) -> [{id, name, folderType}] (AerosLinkOrganization).
        // A literal route, so it wins over the WebDAV catch-all below.
        app.MapGet("/drive/api/userFolders", (HttpContext ctx) =>
        {
            var session = _tokens.Authenticate(ctx.Request, out var failure);
            if (session == null)
                return AuthEndpoints.Unauthorized(failure);

            return Results.Json(session.Account.Organizations.Select(o => new { id = o.Id, name = o.Name, folderType = o.FolderType }));
        });

        app.MapMethods("/drive/{**path}", WebDavMethods, HandleAsync);
    }

    private async Task HandleAsync(HttpContext ctx)
    {
        var request = ctx.Request;
        var response = ctx.Response;
        var method = request.Method.ToUpperInvariant();

        if (method == "OPTIONS")
        {
            response.Headers["DAV"] = "1";
            response.Headers.Allow = string.Join(", ", WebDavMethods);
            response.StatusCode = StatusCodes.Status200OK;
            return;
        }

        var session = _tokens.Authenticate(request, out var failure);
        if (session == null)
        {
            await AuthEndpoints.Unauthorized(failure).ExecuteAsync(ctx);
            return;
        }

        // Request.Path is already percent-decoded (except %2F, which then stays in one segment).
        var path = request.Path.Value ?? "";
        var rest = path.Length > Prefix.Length ? path.Substring(Prefix.Length) : "";
        var segments = rest.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Any(s => s is "." or ".." || s.Contains('\\') || s.Contains('\0') || s.Contains("%2F", StringComparison.OrdinalIgnoreCase)))
        {
            await Text(ctx, StatusCodes.Status400BadRequest, "bad path");
            return;
        }

        if (segments.Length == 0)
        {
            if (method == "PROPFIND")
                await PropfindRootAsync(ctx, session);
            else
                await Text(ctx, StatusCodes.Status405MethodNotAllowed, "the drive root only lists the organization folders");
            return;
        }

        if (!session.OrganizationIds.Contains(segments[0], StringComparer.Ordinal))
        {
            await Text(ctx, StatusCodes.Status403Forbidden, $"organization '{segments[0]}' is not one of this account's organizations");
            return;
        }

        var full = Path.Combine(_root, Path.Combine(segments));
        var parent = segments.Length == 1 ? _root : Path.Combine(_root, Path.Combine(segments[..^1]));

        switch (method)
        {
            case "PROPFIND":
                await PropfindAsync(ctx, segments, full, parent);
                break;
            case "MKCOL":
                await MkcolAsync(ctx, full, parent);
                break;
            case "PUT":
                await PutAsync(ctx, segments, full, parent);
                break;
            case "GET":
            case "HEAD":
                await GetAsync(ctx, segments, full, parent, method == "HEAD");
                break;
            case "DELETE":
                await DeleteAsync(ctx, full);
                break;
        }
    }

    private static bool IsUploadTemp(string name) =>
        name.StartsWith(".upload-", StringComparison.Ordinal) && name.EndsWith(".tmp", StringComparison.Ordinal);

    private bool IsVirtualDir(string[] segments, string full, string parent) =>
        segments[^1] == DirMarker && !File.Exists(full) && !Directory.Exists(full) && Directory.Exists(parent);

    private async Task PropfindAsync(HttpContext ctx, string[] segments, string full, string parent)
    {
        var depth = ctx.Request.Headers["Depth"].ToString().Trim();
        var deep = depth != "0";   // "1", "infinity" or none: list one level.
        var href = Prefix + "/" + string.Join("/", segments.Select(Uri.EscapeDataString));

        var responses = new List<XElement>();
        if (Directory.Exists(full))
        {
            var dir = new DirectoryInfo(full);
            responses.Add(Entry(href + "/", dir));
            if (deep)
            {
                foreach (var child in dir.EnumerateFileSystemInfos().Where(i => !IsUploadTemp(i.Name)).OrderBy(i => i.Name, StringComparer.Ordinal))
                {
                    var childHref = href + "/" + Uri.EscapeDataString(child.Name) + (child is DirectoryInfo ? "/" : "");
                    responses.Add(Entry(childHref, child));
                }
            }
        }
        else if (File.Exists(full))
        {
            responses.Add(Entry(href, new FileInfo(full)));
        }
        else if (IsVirtualDir(segments, full, parent))
        {
            responses.Add(Entry(href, DirMarker, false, 0, Directory.GetLastWriteTimeUtc(parent), Directory.GetCreationTimeUtc(parent)));
        }
        else
        {
            await Text(ctx, StatusCodes.Status404NotFound, "not found");
            return;
        }

        await MultistatusAsync(ctx, responses);
    }

    private async Task PropfindRootAsync(HttpContext ctx, Session session)
    {
        var responses = new List<XElement> { Entry(Prefix + "/", "drive", true, null, Directory.GetLastWriteTimeUtc(_root), Directory.GetCreationTimeUtc(_root)) };
        if (ctx.Request.Headers["Depth"].ToString().Trim() != "0")
        {
            foreach (var orgId in session.OrganizationIds.Distinct().OrderBy(i => i, StringComparer.Ordinal))
            {
                var dir = new DirectoryInfo(Path.Combine(_root, orgId));
                if (dir.Exists)
                    responses.Add(Entry(Prefix + "/" + Uri.EscapeDataString(orgId) + "/", dir));
            }
        }

        await MultistatusAsync(ctx, responses);
    }

    private static async Task MkcolAsync(HttpContext ctx, string full, string parent)
    {
        if (Directory.Exists(full) || File.Exists(full) || (Path.GetFileName(full) == DirMarker && Directory.Exists(parent)))
        {
            await Text(ctx, StatusCodes.Status405MethodNotAllowed, "already exists");
            return;
        }

        if (!Directory.Exists(parent))
        {
            await Text(ctx, StatusCodes.Status409Conflict, "the parent folder does not exist");
            return;
        }

        Directory.CreateDirectory(full);
        ctx.Response.StatusCode = StatusCodes.Status201Created;
    }

    private async Task PutAsync(HttpContext ctx, string[] segments, string full, string parent)
    {
        if (Directory.Exists(full))
        {
            await Text(ctx, StatusCodes.Status405MethodNotAllowed, "a folder has this name");
            return;
        }

        if (segments.Length == 1)
        {
            await Text(ctx, StatusCodes.Status403Forbidden, "files go inside an organization folder, not at the drive root");
            return;
        }

        if (!Directory.Exists(parent))
        {
            await Text(ctx, StatusCodes.Status409Conflict, "the parent folder does not exist");
            return;
        }

        var existed = File.Exists(full);
        // Written beside the target and moved into place, so a broken upload leaves the old file.
        var temp = Path.Combine(parent, $".upload-{Guid.NewGuid():N}.tmp");
        try
        {
            await using (var file = new FileStream(temp, FileMode.CreateNew, FileAccess.Write))
            {
                await ctx.Request.Body.CopyToAsync(file, ctx.RequestAborted);
            }

            File.Move(temp, full, overwrite: true);
        }
        finally
        {
            if (File.Exists(temp))
                File.Delete(temp);
        }

        ctx.Response.StatusCode = existed ? StatusCodes.Status204NoContent : StatusCodes.Status201Created;
    }

    private async Task GetAsync(HttpContext ctx, string[] segments, string full, string parent, bool headOnly)
    {
        if (File.Exists(full))
        {
            var info = new FileInfo(full);
            ctx.Response.StatusCode = StatusCodes.Status200OK;
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength = info.Length;
            ctx.Response.Headers.LastModified = info.LastWriteTimeUtc.ToString("R", CultureInfo.InvariantCulture);
            if (!headOnly)
                await ctx.Response.SendFileAsync(full, ctx.RequestAborted);
            return;
        }

        if (IsVirtualDir(segments, full, parent))
        {
            ctx.Response.StatusCode = StatusCodes.Status200OK;
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength = 0;
            return;
        }

        if (Directory.Exists(full))
        {
            await Text(ctx, StatusCodes.Status405MethodNotAllowed, "this is a folder: use PROPFIND");
            return;
        }

        await Text(ctx, StatusCodes.Status404NotFound, "not found");
    }

    private static async Task DeleteAsync(HttpContext ctx, string full)
    {
        if (Directory.Exists(full))
            Directory.Delete(full, recursive: true);
        else if (File.Exists(full))
            File.Delete(full);
        else
        {
            await Text(ctx, StatusCodes.Status404NotFound, "not found");
            return;
        }

        ctx.Response.StatusCode = StatusCodes.Status204NoContent;
    }

    private static XElement Entry(string href, FileSystemInfo info) =>
        info is FileInfo file
            ? Entry(href, file.Name, false, file.Length, file.LastWriteTimeUtc, file.CreationTimeUtc)
            : Entry(href, info.Name, true, null, info.LastWriteTimeUtc, info.CreationTimeUtc);

    private static XElement Entry(string href, string displayName, bool collection, long? length, DateTime modifiedUtc, DateTime createdUtc)
    {
        var prop = new XElement(Dav + "prop",
            new XElement(Dav + "displayname", displayName),
            new XElement(Dav + "resourcetype", collection ? new XElement(Dav + "collection") : null),
            new XElement(Dav + "getlastmodified", modifiedUtc.ToString("R", CultureInfo.InvariantCulture)),
            new XElement(Dav + "creationdate", createdUtc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)));
        if (!collection)
        {
            prop.Add(new XElement(Dav + "getcontentlength", length ?? 0));
            prop.Add(new XElement(Dav + "getcontenttype", "application/octet-stream"));
        }

        return new XElement(Dav + "response",
            new XElement(Dav + "href", href),
            new XElement(Dav + "propstat", prop, new XElement(Dav + "status", "HTTP/1.1 200 OK")));
    }

    private static async Task MultistatusAsync(HttpContext ctx, List<XElement> responses)
    {
        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
            new XElement(Dav + "multistatus", new XAttribute(XNamespace.Xmlns + "D", Dav.NamespaceName), responses));
        var xml = doc.Declaration + "\n" + doc.ToString(SaveOptions.None);
        var bytes = Encoding.UTF8.GetBytes(xml);

        ctx.Response.StatusCode = StatusCodes.Status207MultiStatus;
        ctx.Response.ContentType = "application/xml; charset=utf-8";
        ctx.Response.ContentLength = bytes.Length;
        await ctx.Response.Body.WriteAsync(bytes, ctx.RequestAborted);
    }

    private static Task Text(HttpContext ctx, int status, string message)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "text/plain; charset=utf-8";
        return ctx.Response.WriteAsync(message + "\n");
    }
}
