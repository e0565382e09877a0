// Stand-in for the data-centre test servers that NetworkTestEngine measures against, which
// cannot be had here. It listens on every address named in NetworkTestEngine.settings and
// answers the engine's three requests: "download?size=N" sends N bytes, "upload" reads the
// request body and "latency" answers at once.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace DataCentreTestServer
{
    public sealed class DataCentreTestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public DataCentreTestServer(string settingsPath)
        {
            var prefixes = File.ReadAllLines(settingsPath)
                .Where(line => !line.StartsWith("#") && line.Contains("="))
                .Select(line => new Uri(line.Substring(line.IndexOf('=') + 1).Trim()).GetLeftPart(UriPartial.Authority) + "/")
                .Distinct();
            foreach (var prefix in prefixes)
                _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                var buffer = new byte[64 * 1024];
                var path = request.Url.AbsolutePath;
                if (path.EndsWith("/download"))
                {
                    var size = long.Parse(request.QueryString["size"]);
                    context.Response.ContentLength64 = size;
                    for (var left = size; left > 0; left -= buffer.Length)
                        context.Response.OutputStream.Write(buffer, 0, (int)Math.Min(buffer.Length, left));
                }
                else if (path.EndsWith("/upload"))
                {
                    while (request.InputStream.Read(buffer, 0, buffer.Length) > 0)
                    {
                    }
                }
                else if (!path.EndsWith("/latency"))
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            var settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetworkTestEngine.settings");
            using (new DataCentreTestServer(settingsPath))
            {
                Console.WriteLine("Data-centre test server stand-in running for " + settingsPath + " until stopped.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
