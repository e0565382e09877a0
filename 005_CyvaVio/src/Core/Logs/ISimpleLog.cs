namespace CyvaVio.Core.Logs
{
	public interface ISimpleLog
	{
		/// <summary>
		/// The message is written as it is; it is never used as a format string.
		/// </summary>
		void Log(LogSeverity severity, string sourceName, object message);
	}
}
