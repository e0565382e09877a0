namespace QUADARIO.SystemTest
{
    /// <summary>
    /// Writes to the trace listeners. A message is formatted only when arguments are given, so text
    /// that holds braces, such as exception output, passes through unchanged.
    /// </summary>
    public static class Logger
    {
        public static void Trace(string message, params object[] args)
        {
            Write("TRACE", message, args);
        }

        public static void Warning(string message, params object[] args)
        {
            Write("WARNING", message, args);
        }

        public static void Error(string message)
        {
            Write("ERROR", message, null);
        }

        private static void Write(string level, string message, object[] args)
        {
            if (args != null && args.Length > 0)
                message = string.Format(message, args);
            System.Diagnostics.Trace.WriteLine(level + ": " + message);
        }
    }
}
