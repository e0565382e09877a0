/*
 * Declares the logging calls on top of ISimpleLog: each takes a severity and a source name, then
 * either a format with its arguments or a message object with an Exception, in both Log and
 * LogWindow forms.
 */
using System;

namespace CyvaVio.Core.Logs
{
	/// <summary>
	/// Logger's public log surface.
	/// </summary>
	public interface ILog : ISimpleLog
	{
		void Log(LogSeverity severity, string sourceName, string format, params object[] args);

		void Log(LogSeverity severity, string sourceName, object message, Exception exception);

		void LogWindow(LogSeverity severity, string sourceName, string format, params object[] args);

		void LogWindow(LogSeverity severity, string sourceName, object message, Exception exception);

		void LogWindow(LogSeverity severity, string sourceName, object message);
	}
}
