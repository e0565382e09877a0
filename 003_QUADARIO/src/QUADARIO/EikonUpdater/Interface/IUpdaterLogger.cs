namespace QUADARIO.EikonUpdater.Interface
{
    /// <summary>
    /// The host's log sink. Every call carries a composite format string and its arguments.
    /// </summary>
    public interface IUpdaterLogger
    {
        void Error(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Information(string format, params object[] args);
        void Trace(string format, params object[] args);
    }

    public enum LogType
    {
        ERROR,
        WARNING,
        INFO,
        TRACE
    }
}
