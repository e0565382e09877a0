/*
 * Four severity levels with implicit values, Debug 0 through Error 3.
 */
namespace CyvaVio.Core.Logs
{
	public enum LogSeverity
	{
		Debug,
		Info,
		Warning,
		Error
	}
}
