/*
 * Runs a minimal HTTP server on a background thread for tests. The constructor reserves a port and
 * starts listening, Answer sets the reply for a path, and Serve handles one request at a time,
 * logging each one before replying. The _answers lock guards both the reply table and the request
 * log, because tests write one and the serving thread writes the other. Dispose closes the
 * listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VelleLio.Tests
{
    /// <summary>
    /// Stands in for the launcher's servers: an HttpListener on 127.0.0.1 and a free port that answers
    /// each path with the text a test gives it (404 otherwise) and records every address and body sent.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
        private readonly Thread _thread;

        public string Url { get; private set; }

        public List<KeyValuePair<string, string>> Requests { get; private set; }

        public LoopbackServer()
        {
            // Binding port 0 lets the OS pick a free loopback port, and the probe is stopped at
            // once so the HttpListener can take that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = string.Format("http://127.0.0.1:{0}/", port);
            Requests = new List<KeyValuePair<string, string>>();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Answer(string path, string text)
        {
            lock (_answers)
            {
                _answers[path] = text;
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives and throws once Dispose closes the
                    // listener, which ends the thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string answer;
                lock (_answers)
                {
                    Requests.Add(new KeyValuePair<string, string>(context.Request.Url.PathAndQuery, body));
                    // The request is logged with its query string, but the reply is looked up by
                    // path alone, so "/x?a=1" and "/x" get the same answer.
                    _answers.TryGetValue(context.Request.Url.AbsolutePath, out answer);
                }
                context.Response.StatusCode = answer == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
