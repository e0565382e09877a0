/*
 * Keeps one shared logger, reached through both static properties, that holds unmanaged trace
 * pointers and two status flags. Every formatting or exception-carrying Log and LogWindow overload
 * reduces its input to a single string and passes it to the three-argument Log overload. Public
 * Dispose calls Dispose(true), which runs DisposeImpl and suppresses finalization, while the false
 * path runs DisposeImpl alone.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace CyvaVio.Core.Logs
{
	public partial class Logger : ILog, ISimpleLog
	{
		/// <summary>
		/// Static instance returned by both InfrastructureLogger and Instance.
		/// </summary>
		private static Logger m_sLogger = new Logger();

		private unsafe kobra.trace.ITraceManager* m_pTraceManager;

		private unsafe kobra.trace.ITraceSource* m_pInfrastructureSource;

		private unsafe std.bq* m_childSources;

		private bool m_bInitialized;

		private bool m_bFailed;

		public static Logger InfrastructureLogger => m_sLogger;

		[Obsolete("For application logging use IHostLogger interface instead. May become error after May 1, 2014. Member may be removed after Aug 1, 2014")]
		public static Logger Instance => m_sLogger;

		public virtual void Log(LogSeverity severity, string sourceName, string format, params object[] args)
		{
			// string.Format throws FormatException if the format refers to an index beyond args.
			Log(severity, sourceName, (object)string.Format(format, args));
		}

		public virtual void Log(LogSeverity severity, string sourceName, object message, Exception exception)
		{
			// Concat turns a null object into an empty string, so a null exception leaves only the
			// message text.
			string text = string.Concat(message, exception);
			Log(severity, sourceName, (object)text);
		}

		public virtual void LogWindow(LogSeverity severity, string sourceName, string format, params object[] args)
		{
			Log(severity, sourceName, (object)string.Format(format, args));
		}

		public virtual void LogWindow(LogSeverity severity, string sourceName, object message, Exception exception)
		{
			string text = string.Concat(message, exception);
			Log(severity, sourceName, (object)text);
		}

		public virtual void LogWindow(LogSeverity severity, string sourceName, object message)
		{
			// Unlike the Concat overloads, this throws NullReferenceException when message is
			// null.
			Log(severity, sourceName, (object)message.ToString());
		}

		private void DisposeFromFinalizer()
		{
			DisposeImpl();
		}

		private void DisposeAndSuppressFinalize()
		{
			DisposeImpl();
			GC.SuppressFinalize(this);
		}

		private Logger()
		{
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// True comes from Dispose(); false is the finalizer path.
			if (disposing)
			{
				DisposeAndSuppressFinalize();
				return;
			}
			DisposeFromFinalizer();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
