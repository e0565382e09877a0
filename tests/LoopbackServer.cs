using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// An HttpListener on a free loopback port that answers every request with the given handler.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public string Url { get; }

        public LoopbackServer(Action<HttpListenerContext> handler)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try { handler(context); }
                        catch (Exception) { context.Response.StatusCode = 500; }
                        try { context.Response.Close(); } catch (Exception) { }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port. The probe is stopped again so that the
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
