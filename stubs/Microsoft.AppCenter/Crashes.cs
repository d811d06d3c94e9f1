// Stand-in for Microsoft.AppCenter.Crashes (not served here): TrackError writes a line and keeps the error in Crashes.Errors.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>One tracked error: the exception and a copy of its properties (empty when none were given).</summary>
    public sealed class TrackedError
    {
        internal TrackedError(Exception exception, IDictionary<string, string> properties)
        {
            Exception = exception;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public Exception Exception { get; }

        public IReadOnlyDictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// Errors are kept when Crashes was passed to AppCenter.Start and is enabled (the default); every call is
    /// written to stdout either way.
    /// </summary>
    public class Crashes
    {
        private static readonly object Gate = new object();
        private static readonly List<TrackedError> Kept = new List<TrackedError>();
        private static bool enabled = true;

        /// <summary>The errors kept so far, oldest first (a copy).</summary>
        public static IReadOnlyList<TrackedError> Errors
        {
            get
            {
                lock (Gate)
                {
                    return Kept.ToArray();
                }
            }
        }

        /// <summary>Forgets the kept errors (for tests).</summary>
        public static void ClearErrors()
        {
            lock (Gate)
            {
                Kept.Clear();
            }
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            lock (Gate)
            {
                Crashes.enabled = enabled;
            }
            AppCenter.Log("Crashes enabled=" + enabled);
            return Task.CompletedTask;
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            string notKept;
            lock (Gate)
            {
                notKept = AppCenter.NotKeptBecause(typeof(Crashes), enabled);
                if (notKept.Length == 0)
                {
                    Kept.Add(new TrackedError(exception, properties));
                }
            }
            var what = exception == null ? "(null)" : exception.GetType().FullName + ": " + exception.Message;
            AppCenter.Log("TrackError " + what + " " + AppCenter.Format(properties) + notKept);
        }
    }
}
