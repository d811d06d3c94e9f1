// Stand-in for Xamarin.Essentials Share and Email: nothing opens; each request is printed to stdout and kept as the last one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>Thrown by the real library when a feature is missing on the phone; the stand-in never throws it.</summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A file on this machine, by its full path.</summary>
    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath)
            : base(fullPath)
        {
        }
    }

    public class EmailAttachment : FileBase
    {
        public EmailAttachment(string fullPath)
            : base(fullPath)
        {
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public class ShareMultipleFilesRequest : ShareRequestBase
    {
        public List<ShareFile> Files { get; set; } = new List<ShareFile>();
    }

    public static class Share
    {
        /// <summary>The last request passed to RequestAsync (a ShareFileRequest or ShareMultipleFilesRequest).</summary>
        public static ShareRequestBase LastRequest { get; private set; }

        public static Task RequestAsync(ShareFileRequest request) => Record(request, new[] { request?.File });

        public static Task RequestAsync(ShareMultipleFilesRequest request) => Record(request, request?.Files);

        private static Task Record(ShareRequestBase request, IEnumerable<ShareFile> files)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            var paths = (files ?? Enumerable.Empty<ShareFile>()).Where(f => f != null).Select(f => f.FullPath).ToList();
            if (paths.Count == 0)
            {
                throw new ArgumentException("No files to share.", nameof(request));
            }
            LastRequest = request;
            Console.WriteLine("Share: " + request.Title + " " + string.Join(" ", paths));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        /// <summary>The last message passed to ComposeAsync.</summary>
        public static EmailMessage LastMessage { get; private set; }

        public static Task ComposeAsync(EmailMessage message)
        {
            LastMessage = message ?? throw new ArgumentNullException(nameof(message));
            Console.WriteLine("Email: to=" + string.Join(",", message.To ?? new List<string>())
                + " subject=" + message.Subject
                + " attachments=" + string.Join(",", (message.Attachments ?? new List<EmailAttachment>()).Select(a => a.FullPath))
                + Environment.NewLine + message.Body);
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Browser
    {
        /// <summary>The address last asked for.</summary>
        public static string LastUri { get; private set; }

        /// <summary>
        /// Any string is stored and printed as given, null or malformed included, whereas the real
        /// OpenAsync turns it into a Uri first and so throws for one that is not a valid address.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            LastUri = uri;
            Console.WriteLine($"Browser: {uri}");
            return Task.CompletedTask;
        }
    }
}
