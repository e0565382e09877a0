// Stand-in for the update server, the heartbeat and the admin portal that EikonUpdater calls: starts
// the server of Server.cs on a package folder and a loopback port.
using System;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <package folder> <port>");
                return 1;
            }
            using (var server = new Server(args[0], int.Parse(args[1])))
            {
                Console.WriteLine("Serving {0} at {1} (update server, and proxy for the heartbeat and admin portal). Ctrl+C stops it.", args[0], server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
