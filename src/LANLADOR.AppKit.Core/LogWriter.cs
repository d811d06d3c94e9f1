/*
 * Two parallel log-writer contracts with the same severity methods, one synchronous and one
 * returning Task. They match ILogger's two RegisterWriter overloads.
 */
using System;
using System.Threading.Tasks;

namespace LANLADOR.AppKit.Core
{
    public interface ILogWriterSync
    {
        void Debug(object log);
        void Information(object log);
        void Error(object log);
        void Exception(object log, Exception exception);
        void Warning(object log);
    }

    public interface ILogWriter
    {
        Task Debug(object log);
        Task Information(object log);
        Task Error(object log);
        Task Exception(object log, Exception exception);
        Task Warning(object log);
    }
}
