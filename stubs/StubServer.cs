using System;
using System.Net;
using System.Threading;

namespace MivaTia.PrimeHandle.Stubs
{
    /// <summary>
    /// Stand-in server: answers the requests of one HttpListener prefix, one at a time, on a thread of its own.
    /// </summary>
    public abstract class StubServer
    {
        private HttpListener _listener = new HttpListener();
        private Thread _thread;

        /// <param name="prefix">the listener prefix, such as http://127.0.0.1:8080/</param>
        protected StubServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// Starts listening
        /// </summary>
        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Loop);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Stops listening
        /// </summary>
        public void Stop()
        {
            _listener.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    try
                    {
                        context.Response.StatusCode = 500;
                    }
                    catch { }
                }
                try
                {
                    context.Response.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Answers one request
        /// </summary>
        protected abstract void Handle(HttpListenerContext context);
    }
}
