/*
 * Serves HTTP on a loopback port by starting an HttpListener on a port the OS reported free, then
 * looping on a background thread that gives each request context to the caller's handler, sets
 * status 500 if the handler throws, and closes the response. Reply and ReadBody are static helpers
 * a handler uses to write a body and to read the request body as UTF-8. Dispose closes the
 * listener, which makes GetContext throw and ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MIVETRO.Web.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 and a free port; each request goes to the test's handler.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; private set; }

        public TestServer(Action<HttpListenerContext> handler)
        {
            // Binding port 0 lets the OS choose an unused port; the probe is stopped so
            // HttpListener can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed, and returning ends the
                    // thread.
                    try { context = listener.GetContext(); }
                    catch { return; }
                    try { handler(context); }
                    catch { context.Response.StatusCode = 500; }
                    try { context.Response.Close(); }
                    catch { }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Writes a body in the given encoding.
        /// </summary>
        public static void Reply(HttpListenerContext context, string body, string contentType = "text/html; charset=utf-8", Encoding encoding = null)
        {
            // A null encoding means UTF-8. ContentLength64 is a byte count, not a character count,
            // so "é" counts as 2 bytes in UTF-8.
            byte[] data = (encoding ?? Encoding.UTF8).GetBytes(body);
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }

        public static string ReadBody(HttpListenerContext context)
        {
            return new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
