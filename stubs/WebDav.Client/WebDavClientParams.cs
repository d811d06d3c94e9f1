// Stand-in for the WebDav.Client package (not served here): settings the caller copies onto its own HttpClient.
using System;
using System.Collections.Generic;
using System.Net;

namespace WebDav
{
    public class WebDavClientParams
    {
        public Uri BaseAddress { get; set; }

        public ICredentials Credentials { get; set; }

        // Never null by default: the caller iterates it unconditionally.
        public IDictionary<string, string> DefaultRequestHeaders { get; set; } = new Dictionary<string, string>();

        public bool PreAuthenticate { get; set; }

        public IWebProxy Proxy { get; set; }

        public TimeSpan? Timeout { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public bool UseProxy { get; set; } = true;
    }
}
