// Stand-in for the data-management server (a separate program that cannot be had): serves the connector's
// requests over HTTP on this machine, at the address given on the command line.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace IngressServer
{
    public static class Program
    {
        /// <summary>mono IngressServer.exe [http://127.0.0.1:8765/]</summary>
        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
            if (!new Uri(prefix).IsLoopback)
            {
                Console.Error.WriteLine("The stand-in server listens on this machine only (127.0.0.1 or localhost)");
                return 2;
            }
            using (HttpServer server = new HttpServer(prefix, new RepositoryServer()))
            {
                Console.WriteLine("Ingress stand-in server listening on " + prefix + " (Ctrl-C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }

    /// <summary>Serves each POST's body to the repository and writes back its answer.</summary>
    public class HttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly RepositoryServer _repository;
        private readonly Thread _thread;

        public HttpServer(string prefix, RepositoryServer repository)
        {
            _repository = repository;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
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
                string request = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(_repository.Handle(request));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
