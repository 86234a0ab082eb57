/*
 * Minimal HTTP server over HttpListener. The constructor registers the prefixes and starts
 * listening at once. Run loops on a pool thread, taking each request and answering it on another
 * pool thread with the responder's string, sent as UTF-8 with its length. Stop stops and closes
 * the listener, which ends the loop.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace SystemShared.SimpleWebServer
{
    public class WebServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> _responder;

        public WebServer(Func<HttpListenerRequest, string> responder, string[] prefixes)
        {
            _responder = responder;
            foreach (var prefix in prefixes)
                _listener.Prefixes.Add(prefix);
            // Start throws if a prefix can't be registered, so the constructor fails rather than
            // returning a server that isn't listening.
            _listener.Start();
        }

        public bool IsListening
        {
            get
            {
                return _listener.IsListening;
            }
        }

        public void Run()
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        // GetContext blocks until a request arrives. After Stop it throws; the
                        // catch swallows that, and the loop exits because IsListening is then
                        // false.
                        var context = _listener.GetContext();
                        // context is a new local on each pass, so each queued answer works on its
                        // own request while the loop goes back to waiting.
                        ThreadPool.QueueUserWorkItem(c => Answer(context));
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                // An exception from the responder or from writing is swallowed here, so nothing is
                // written or logged for that request.
                var buffer = Encoding.UTF8.GetBytes(_responder(context.Request));
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                context.Response.OutputStream.Close();
            }
            catch (Exception)
            {
            }
        }

        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
