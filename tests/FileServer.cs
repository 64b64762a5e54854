/*
 * Stands in for the web server or proxy in the download tests. A background thread accepts
 * requests from an HttpListener on a free port and hands each one to a pool thread. That thread
 * checks proxy credentials, serves /file.bin whole or in the requested byte range, and counts
 * ranged requests. Tests read Port, Url, RangedRequests and Credentials after the program runs,
 * and can set OnRange to act in the middle of a download. Dispose closes the listener, which ends
 * the accept loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager.Tests
{
    /// <summary>
    /// Serves one file at /file.bin from a listener on loopback, in byte ranges when asked to;
    /// as a proxy it answers 407 until the request carries Basic credentials.
    /// </summary>
    internal sealed class FileServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly byte[] data;
        private readonly bool acceptRanges;
        private readonly bool asProxy;
        /// <summary>
        /// This is updated with Interlocked because several pool threads answer requests at once.
        /// </summary>
        private int rangedRequests;

        internal FileServer(byte[] data, bool acceptRanges, bool asProxy = false)
        {
            this.data = data;
            this.acceptRanges = acceptRanges;
            this.asProxy = asProxy;
            this.Port = FreePort();
            // A proxy is sent absolute URLs whose host is not its own, which only '*' accepts.
            this.listener.Prefixes.Add(string.Format("http://{0}:{1}/", asProxy ? "*" : "127.0.0.1", this.Port));
            this.listener.Start();
            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        internal int Port { get; }

        internal string Url => "http://127.0.0.1:" + this.Port + "/file.bin";

        internal int RangedRequests => this.rangedRequests;

        internal string Credentials { get; private set; }

        /// <summary>
        /// Runs on a ranged request before its body is sent.
        /// </summary>
        internal Action OnRange { get; set; }

        /// <summary>
        /// Binding to port 0 lets the system choose an unused loopback port. The probe stops before
        /// returning, so the port is left free for the listener, and it refuses connections when
        /// nothing binds it.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Listen()
        {
            try
            {
                // GetContext blocks until a request arrives and throws once Dispose closes the
                // listener, which ends this loop and its thread.
                while (true)
                {
                    HttpListenerContext context = this.listener.GetContext();
                    // The downloader keeps its first response open while it asks for the segments.
                    ThreadPool.QueueUserWorkItem(_ => this.Answer(context));
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                // As a proxy, the server answers 407 with a Basic challenge to any request without
                // this header, so the client must send credentials again.
                string authorization = context.Request.Headers["Proxy-Authorization"];
                if (this.asProxy && authorization == null)
                {
                    response.StatusCode = 407;
                    response.AddHeader("Proxy-Authenticate", "Basic realm=\"test\"");
                    response.Close();
                    return;
                }

                if (authorization != null)
                {
                    // Strips the "Basic " prefix and decodes the base64, which leaves
                    // user:password, for example Asia\puser:pw.
                    this.Credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Basic ".Length)));
                }

                if (context.Request.Url.AbsolutePath != "/file.bin")
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }

                int start = 0, end = this.data.Length - 1;
                // Only a closed range such as bytes=0-3071999 matches. An open range like
                // bytes=100- does not match, so the whole file is sent.
                Match range = Regex.Match(context.Request.Headers["Range"] ?? string.Empty, @"bytes=(\d+)-(\d+)");
                if (range.Success)
                {
                    // The count and OnRange run for any matching Range header before acceptRanges
                    // is checked, so a server without range support still records them.
                    Interlocked.Increment(ref this.rangedRequests);
                    this.OnRange?.Invoke();
                }

                if (this.acceptRanges)
                {
                    response.AddHeader("Accept-Ranges", "bytes");
                    if (range.Success)
                    {
                        start = int.Parse(range.Groups[1].Value);
                        // A start at or past the end of the data gets 416 with no body.
                        if (start >= this.data.Length)
                        {
                            response.StatusCode = 416;
                            response.Close();
                            return;
                        }

                        // The end is clamped to the last byte. For 7168000 bytes,
                        // bytes=6144000-9215999 becomes 6144000-7167999, a body of 1024000 bytes.
                        end = Math.Min(int.Parse(range.Groups[2].Value), end);
                        response.StatusCode = 206;
                        response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, this.data.Length));
                    }
                }

                // Without acceptRanges, start and end keep their defaults, so the whole file is
                // sent with status 200 even when a range was requested.
                response.ContentLength64 = end - start + 1;
                response.OutputStream.Write(this.data, start, end - start + 1);
                response.Close();
            }
            catch (Exception)
            {
                // The client closed a response it did not read to the end.
                response.Abort();
            }
        }
    }
}
