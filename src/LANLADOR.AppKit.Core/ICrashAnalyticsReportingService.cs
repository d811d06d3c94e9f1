/*
 * Contract for a crash-analytics reporter: API-key registration, exception reports, and named
 * events with optional properties.
 */
using System;
using System.Collections.Generic;

namespace LANLADOR.AppKit.Core
{
    public interface ICrashAnalyticsReportingService
    {
        void Register(string apiKey);
        void SendReport(Exception exception);
        void TrackEvent(string name, Dictionary<string, string> properties = null);
    }
}
