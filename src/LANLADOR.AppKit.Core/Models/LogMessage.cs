/*
 * Represents one log entry: the constructor stamps a fresh GUID and the current UTC time and
 * splits the given type into namespace and class name, and ToString renders the entry as one line,
 * adding the stack trace only for exceptions.
 */
using System;

namespace LANLADOR.AppKit.Core.Models
{
	public class LogMessage
	{
		public string LogId { get; set; }

		public DateTime TimeStamp { get; set; }

		public string AssemblyName { get; set; }

		public string ClassName { get; set; }

		public string MethodName { get; set; }

		public LogType Type { get; set; }

		public string Message { get; set; }

		public string Stacktrace { get; set; }

        public string ApplicationName { get; set; }


		public LogMessage(string appname, Type type, string method, string message, LogType logType, string stacktrace)
		{
            this.ApplicationName = appname;
			this.LogId = Guid.NewGuid ().ToString ();
			this.TimeStamp = DateTime.UtcNow;

			// A null type leaves both position fields empty, and AssemblyName holds the namespace
			// rather than an assembly name.
			this.AssemblyName = type != null ? type.Namespace : "";
			this.ClassName = type != null ? type.Name : "";

			this.MethodName = method;
			this.Type = logType;

			this.Message = message;
			this.Stacktrace = stacktrace;
		}

		public override string ToString ()
		{
			string levelString = "<" + Type.ToString() + ">";
            string posString = $"[{AssemblyName}:{ClassName}:{MethodName}]";
            // Yields "App - MM/dd/yyyy hh:mm:ss.fff tt <LEVEL>[Ns:Class:Method] text", with no
            // space between the level and position, a 12-hour UTC time with AM/PM, and the trace
            // on a new line only for EXCEPTION.
            return ApplicationName + " - " + TimeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff tt") + " " + levelString + posString + " " + Message + (Type == LogType.EXCEPTION ? "\n" + Stacktrace : "");
		}
	}
}
