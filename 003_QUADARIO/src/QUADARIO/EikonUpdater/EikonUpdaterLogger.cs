/*
 * Wraps an IUpdaterLogger so each message gets a fixed tag prepended to its format string before
 * it is forwarded at the matching level; with no inner logger, messages are dropped.
 */
using QUADARIO.EikonUpdater.Interface;

namespace QUADARIO.EikonUpdater
{
    public class EikonUpdaterLogger
    {
        IUpdaterLogger _logger;
        string _prefix = "[EikonUpdater]";

        public EikonUpdaterLogger(IUpdaterLogger a_logger, string a_prefix = "")
        {
            // Appends the caller's prefix and a space after the tag, so "Net" yields
            // "[EikonUpdater]Net " and the default yields "[EikonUpdater] ".
            _prefix += a_prefix + " ";
            _logger = a_logger;
        }

        public void Error(string format, params object[] args)
        {
            Log(LogType.ERROR, format, args);
        }

        public void Warning(string format, params object[] args)
        {
            Log(LogType.WARNING, format, args);
        }

        public void Info(string format, params object[] args)
        {
            Log(LogType.INFO, format, args);
        }

        public void Debug(string format, params object[] args)
        {
            // Debug output goes to the inner logger's Trace level.
            Log(LogType.TRACE, format, args);
        }

        public void Log(LogType type, string format, params object[] args)
        {
            // Only the format string is prefixed; args are passed through unchanged.
            format = _prefix + format;

            // A null inner logger makes every call a silent no-op.
            if (_logger == null)
            {
                return;
            }
            // LogType values without a case here are not logged.
            switch (type)
            {
                case LogType.ERROR:
                    {
                        _logger.Error(format, args);
                        break;
                    }

                case LogType.WARNING:
                    {
                        _logger.Warning(format, args);
                        break;
                    }

                case LogType.INFO:
                    {
                        _logger.Information(format, args);
                        break;
                    }

                case LogType.TRACE:
                    {
                        _logger.Trace(format, args);
                        break;
                    }
            }
        }
    }
}
