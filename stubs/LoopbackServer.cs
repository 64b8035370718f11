// Part of the portal and connector stand-ins (stubs/portal, stubs/connector): an HTTP server that
// listens on this machine only and hands each request to the stand-in on the thread pool.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected void Start(params string[] prefixes)
        {
            foreach (var prefix in prefixes)
            {
                _listener.Prefixes.Add(prefix);
            }
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                Handle(context);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                var text = Encoding.UTF8.GetBytes(ex.Message);
                response.OutputStream.Write(text, 0, text.Length);
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>Answers the request; an exception answers 500 with its message.</summary>
        protected abstract void Handle(HttpListenerContext context);

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
