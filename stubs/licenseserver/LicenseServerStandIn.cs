// Stand-in for the licence server (LicensingProtocolRev2's counterpart): an HTTP server on 127.0.0.1 with a free
// port that answers every request - check, activation, deactivation - with the protocol's status "1", which the
// client reads as "deactivated". It never activates anything.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace licenseserver
{
    public sealed class LicenseServerStandIn : IDisposable
    {
        private const string Refusal = "1";

        private readonly HttpListener listener = new HttpListener();

        /// <summary>The address to set as the licence server.</summary>
        public string url { get; }

        public LicenseServerStandIn()
        {
            url = "http://127.0.0.1:" + freePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(serve);
        }

        private static int freePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                byte[] body = Encoding.UTF8.GetBytes(Refusal);
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
