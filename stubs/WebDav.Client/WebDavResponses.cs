// Stand-in for the WebDav.Client package (not served here): response and resource types returned by WebDavClient.
using System;
using System.Collections.Generic;
using System.IO;

namespace WebDav
{
    public class WebDavResponse
    {
        public WebDavResponse(int statusCode, string description)
        {
            StatusCode = statusCode;
            Description = description;
        }

        public int StatusCode { get; }

        /// <summary>The HTTP reason phrase.</summary>
        public string Description { get; }

        public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;

        public override string ToString()
        {
            return $"WebDAV response - StatusCode: {StatusCode}, Description: {Description}";
        }
    }

    public class PropfindResponse : WebDavResponse
    {
        public PropfindResponse(int statusCode, string description, IReadOnlyCollection<WebDavResource> resources)
            : base(statusCode, description)
        {
            Resources = resources ?? new List<WebDavResource>();
        }

        public IReadOnlyCollection<WebDavResource> Resources { get; }
    }

    /// <summary>Owns the body stream; Dispose releases it and the underlying HTTP response.</summary>
    public class WebDavStreamResponse : WebDavResponse, IDisposable
    {
        private readonly IDisposable owner;

        public WebDavStreamResponse(int statusCode, string description, Stream stream, IDisposable owner = null)
            : base(statusCode, description)
        {
            Stream = stream;
            this.owner = owner;
        }

        public Stream Stream { get; }

        public void Dispose()
        {
            Stream?.Dispose();
            owner?.Dispose();
        }
    }

    public class WebDavResource
    {
        public WebDavResource(string uri, string displayName, bool isCollection)
        {
            Uri = uri;
            DisplayName = displayName;
            IsCollection = isCollection;
        }

        /// <summary>The href exactly as the server sent it, usually a path such as "/drive/org/x.sor".</summary>
        public string Uri { get; }

        public string DisplayName { get; }

        public bool IsCollection { get; }
    }
}
