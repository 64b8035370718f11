// Part of the portal and connector stand-ins (stubs/portal, stubs/connector): an HTTP server that
// listens on this machine only and hands each request to the stand-in on the thread pool.
using System;
using System.Net;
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
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        /// <summary>Answers the request and closes its response.</summary>
        protected abstract void Handle(HttpListenerContext context);

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
