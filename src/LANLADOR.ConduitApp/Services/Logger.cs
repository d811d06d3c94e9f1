using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Models;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LANLADOR.ConduitApp.Services
{
	/// <summary>
	/// The Logger.
	/// Implements the <see cref="LANLADOR.AppKit.Core.ILogger" />
	/// </summary>
	/// <seealso cref="LANLADOR.AppKit.Core.ILogger" />
	public class Logger : ILogger
	{
		/// <summary>
		/// The crash analytics reporting service
		/// </summary>
		private ICrashAnalyticsReportingService _crashAnalyticsReportingService;
		/// <summary>
		/// The sync writers
		/// </summary>
		private readonly List<ILogWriterSync> _syncWriters = new List<ILogWriterSync>();
		/// <summary>
		/// The writers
		/// </summary>
		private readonly List<ILogWriter> _writers = new List<ILogWriter>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Logger" /> class.
		/// </summary>
		public Logger()
		{
			// Default source name stamped on every LogMessage; it may be changed at any time and
			// applies to later messages.
			this.LoggingAsAppName = "LANLADOR.ConduitApp";
		}

		/// <summary>
		/// Gets or sets the name of the logging as application.
		/// </summary>
		/// <value>The name of the logging as application.</value>
		public string LoggingAsAppName { get; set; }

		/// <summary>
		/// Debugs the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="type">The type.</param>
		/// <param name="callerMember">The caller member.</param>
		public void Debug(string message, Type type = null, string callerMember = null)
		{
			var logEvent = new LogMessage(this.LoggingAsAppName, type, callerMember, message, LogType.DEBUG, "");
			Console.WriteLine(message);
			// Writers registered through the other interface run first, then the synchronous ones;
			// an exception thrown by any writer stops the rest and the crash report.
			foreach (var writer in this._writers)
			{
				writer.Debug(logEvent);
			}
			foreach (var writer in this._syncWriters)
			{
				writer.Debug(logEvent);
			}
		}

		/// <summary>
		/// Errors the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="type">The type.</param>
		/// <param name="callerMember">The caller member.</param>
		public void Error(string message, Type type = null, string callerMember = null)
		{
			var logEvent = new LogMessage(this.LoggingAsAppName, type, callerMember, message, LogType.ERROR, "");
			Console.WriteLine(message);
			foreach (var writer in this._writers)
			{
				writer.Error(logEvent);
			}
			foreach (var writer in this._syncWriters)
			{
				writer.Error(logEvent);
			}
			// Only Error and Exception reach the crash service; when none is registered the
			// null-conditional call skips reporting without failing.
			this._crashAnalyticsReportingService?.SendReport(new Exception(message));
		}

		/// <summary>
		/// Exceptions the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="exception">The exception.</param>
		/// <param name="type">The type.</param>
		/// <param name="callerMember">The caller member.</param>
		public void Exception(string message, Exception exception, Type type = null, string callerMember = null)
		{
			// exception must not be null, since ToString is called on it before any writer runs;
			// the full text is carried in the message as well as passed to each writer.
			var logEvent = new LogMessage(this.LoggingAsAppName, type, callerMember, message, LogType.EXCEPTION, exception.ToString());
			Console.WriteLine(message);
			foreach (var writer in this._writers)
			{
				writer.Exception(logEvent, exception);
			}
			foreach (var writer in this._syncWriters)
			{
				writer.Exception(logEvent, exception);
			}
			// The original exception object is reported as is, unlike Error, which has none and
			// wraps the message text in a new Exception.
			this._crashAnalyticsReportingService?.SendReport(exception);
		}

		/// <summary>
		/// Informations the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="type">The type.</param>
		/// <param name="callerMethodName">The caller member.</param>
		public void Information(string message, Type type = null, [CallerMemberName] string callerMethodName = null)
		{
			Console.WriteLine(message);
			var logEvent = new LogMessage(this.LoggingAsAppName, type, callerMethodName, message, LogType.INFORMATION, "");
			foreach (var writer in this._writers)
			{
				writer.Information(logEvent);
			}
			foreach (var writer in this._syncWriters)
			{
				writer.Information(logEvent);
			}
		}

		/// <summary>
		/// Pages the opened.
		/// </summary>
		/// <param name="Message">The message.</param>
		public void PageOpened(string Message)
		{
			// The caller member is fixed, so every page event carries the same tag whatever code
			// called it.
			this.Information("PageOpened:" + Message, null, "PageOpened");
		}

		/// <summary>
		/// Registers the crash reporting service.
		/// </summary>
		/// <param name="crashAnalyticsReportingService">The crash analytics reporting service.</param>
		public void RegisterCrashReportingService(ICrashAnalyticsReportingService crashAnalyticsReportingService)
		{
			// Registering again replaces the previous service, and passing null turns crash
			// reporting off.
			this._crashAnalyticsReportingService = crashAnalyticsReportingService;
		}

		/// <summary>
		/// Registers the writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void RegisterWriter(ILogWriter writer)
		{
			// Registration is keyed by runtime type, so a second writer of the same class is
			// silently ignored even if it is a different instance or configured differently; the
			// first one registered stays.
			if ((this._writers.Exists(item => item.GetType() == writer.GetType()) == false))
			{
				this._writers.Add(writer);
			}
		}

		/// <summary>
		/// Registers the writer.
		/// </summary>
		/// <param name="syncWriter">The synchronize writer.</param>
		public void RegisterWriter(ILogWriterSync syncWriter)
		{
			// Synchronous writers are deduplicated by runtime type separately from the other list,
			// so one class implementing both interfaces can be registered once in each.
			if ((this._syncWriters.Exists(item => item.GetType() == syncWriter.GetType()) == false))
			{
				this._syncWriters.Add(syncWriter);
			}
		}

		/// <summary>
		/// Users the interaction.
		/// </summary>
		/// <param name="Message">The message.</param>
		public void UserInteraction(string Message)
		{
			// As with PageOpened, the tag is fixed and the message prefixed to tell these events
			// apart.
			this.Information("UserInteractionMessage:" + Message, null, "UserInteraction");
		}

		/// <summary>
		/// Warnings the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="type">The type.</param>
		/// <param name="callerMember">The caller member.</param>
		public void Warning(string message, Type type = null, string callerMember = null)
		{
			Console.WriteLine(message);
			var logEvent = new LogMessage(this.LoggingAsAppName, type, callerMember, message, LogType.WARNING, "");
			foreach (var writer in this._writers)
			{
				writer.Warning(logEvent);
			}
			foreach (var writer in this._syncWriters)
			{
				writer.Warning(logEvent);
			}
		}
	}
}
