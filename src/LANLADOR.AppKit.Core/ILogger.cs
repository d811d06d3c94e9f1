/*
 * Contract for a logger that accepts asynchronous and synchronous writers and a crash-reporting
 * service, and offers one method per severity level.
 */
using System;
using System.Runtime.CompilerServices;

namespace LANLADOR.AppKit.Core
{
    public interface ILogger
    {
        string LoggingAsAppName { get; set; }
        void RegisterWriter(ILogWriter writer);
        void RegisterWriter(ILogWriterSync syncWriter);
        void RegisterCrashReportingService(ICrashAnalyticsReportingService crashAnalyticsReportingService);
        /// <summary>
        /// When callerMember is omitted, the compiler fills it with the calling member's name. The
        /// type parameter optionally names the source class.
        /// </summary>
        void Debug(string message, Type type = null, [CallerMemberName]string callerMember = null);
        void Information(string message, Type type = null, [CallerMemberName] string callerMember = null);
        void Error(string message, Type type = null, [CallerMemberName] string callerMember = null);
        void Exception(string message, Exception exception, Type type = null, [CallerMemberName] string callerMember = null);
        void Warning(string message, Type type = null, [CallerMemberName] string callerMember = null);
    }
}
