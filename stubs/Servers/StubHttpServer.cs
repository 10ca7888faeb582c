// Base of the stand-in servers: a small HTTP server on 127.0.0.1 (HttpListener) that hands each
// request to the stand-in's own handler. Port 0 picks a free port.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MIRINOR.Stubs.Servers
{
    public abstract class StubHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        protected StubHttpServer(int port)
        {
            Port = port == 0 ? FreePort() : port;
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Loop);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                _ = Task.Run(() =>
                {
                    try { Handle(ctx); }
                    catch (Exception ex) { Reply(ctx, 500, "text/plain", ex.Message); }
                });
            }
        }

        protected abstract void Handle(HttpListenerContext ctx);

        protected static string ReadBody(HttpListenerContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.InputStream, ctx.Request.ContentEncoding ?? Encoding.UTF8);
            return reader.ReadToEnd();
        }

        protected static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
        {
            Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        protected static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
