/*
 * Enumerates log severities. Declaration order sets the underlying values, so INFORMATION is zero.
 */
namespace LANLADOR.AppKit.Core.Models
{
    public enum LogType
    {
        INFORMATION,
        DEBUG,
        WARNING,
        ERROR,
        EXCEPTION
    }
}
