using System.Diagnostics;

namespace CyvaVio.Core.Logs
{
	public partial class Logger
	{
		/// <summary>
		/// Every entry goes to System.Diagnostics.Trace as "[severity] source: message". The native
		/// trace manager the fields point at cannot be had here (see stubs/KobraTrace).
		/// </summary>
		public virtual void Log(LogSeverity severity, string sourceName, object message)
		{
			Trace.WriteLine(string.Format("[{0}] {1}: {2}", severity, sourceName, message));
		}

		/// <summary>
		/// No native trace manager or source is held, so only the listeners are flushed.
		/// </summary>
		private void DisposeImpl()
		{
			Trace.Flush();
		}
	}
}
