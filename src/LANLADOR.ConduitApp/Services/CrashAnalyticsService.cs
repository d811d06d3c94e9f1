/*
 * Forwards error reports and named events to App Center Crashes and Analytics.
 */
using LANLADOR.AppKit.Core;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using System;
using System.Collections.Generic;

namespace LANLADOR.ConduitApp.Services
{
    public class CrashAnalyticsService : ICrashAnalyticsReportingService
    {
        /// <summary>
        /// The key is not used; this method has no effect.
        /// </summary>
        public void Register(string apiKey)
        {
        }

        public void SendReport(Exception exception)
        {
            Crashes.TrackError(exception);
        }

        public void TrackEvent(string name, Dictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
        }
    }
}
