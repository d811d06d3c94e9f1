// Stand-in for Microsoft.AppCenter.Analytics (not served here): TrackEvent writes a line and keeps the event in Analytics.Events.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>One tracked event: its name and a copy of its properties (empty when none were given).</summary>
    public sealed class AnalyticsEvent
    {
        internal AnalyticsEvent(string name, IDictionary<string, string> properties)
        {
            Name = name;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Name { get; }

        public IReadOnlyDictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// Events are kept when Analytics was passed to AppCenter.Start and is enabled (the default); every call is
    /// written to stdout either way.
    /// </summary>
    public class Analytics
    {
        private static readonly object Gate = new object();
        private static readonly List<AnalyticsEvent> Kept = new List<AnalyticsEvent>();
        private static bool enabled = true;

        /// <summary>The events kept so far, oldest first (a copy).</summary>
        public static IReadOnlyList<AnalyticsEvent> Events
        {
            get
            {
                lock (Gate)
                {
                    return Kept.ToArray();
                }
            }
        }

        /// <summary>Forgets the kept events (for tests).</summary>
        public static void ClearEvents()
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
                Analytics.enabled = enabled;
            }
            AppCenter.Log("Analytics enabled=" + enabled);
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            string notKept;
            lock (Gate)
            {
                notKept = AppCenter.NotKeptBecause(typeof(Analytics), enabled);
                if (notKept.Length == 0)
                {
                    Kept.Add(new AnalyticsEvent(name, properties));
                }
            }
            AppCenter.Log("TrackEvent " + name + " " + AppCenter.Format(properties) + notKept);
        }
    }
}
