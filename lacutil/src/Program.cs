using CyvaVio.Core.Logs;

namespace CyvaVio.Lac
{
    static class Program
    {
        /// <summary>
        /// lacutil [LAC folder]: checks the given LAC folder, or the newest one in the cache when
        /// none is given. The exit code is the result of LacChecker.Check.
        /// </summary>
        static int Main(string[] args)
        {
            return LacChecker.Check(args.Length > 0 ? args[0] : null, Logger.InfrastructureLogger);
        }
    }
}
