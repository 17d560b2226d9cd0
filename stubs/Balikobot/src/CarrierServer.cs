// Stands in for the parcel carrier service's web server: serves its calls and papers on this machine only (namespace Balikobot, the stand-in's own).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Balikobot
{
    /// <summary>
    /// An HTTP server on 127.0.0.1: POST {call} with Basic credentials and a JSON body is answered by
    /// CarrierService.Call, GET files/… with the PDF CarrierService.GetFile makes (404 when there is
    /// none). Requests are handled one at a time, each noted on the console.
    /// </summary>
    public sealed class CarrierServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();

        public CarrierService Service { get; }

        /// <param name="url">http://127.0.0.1:PORT/ — only this machine is served.</param>
        public CarrierServer(string url, CarrierService service)
        {
            Uri uri = new Uri(url);
            if (!uri.IsLoopback)
                throw new ArgumentException("The stand-in serves this machine only: use http://127.0.0.1:PORT/.", nameof(url));
            Service = service;
            Service.BaseUrl = uri.GetLeftPart(UriPartial.Authority) + "/";
            _Listener.Prefixes.Add(Service.BaseUrl);
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => _Listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _Listener.GetContext(); }
                catch (Exception) when (!_Listener.IsListening) { return; }
                try { Answer(context); }
                catch (Exception ex) { Console.WriteLine(context.Request.Url.AbsolutePath + ": " + ex.Message); context.Response.Abort(); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            byte[] body;
            if (context.Request.HttpMethod == "GET")
            {
                body = Service.GetFile(path);
                context.Response.StatusCode = body == null ? 404 : 200;
                context.Response.ContentType = "application/pdf";
                body = body ?? new byte[0];
                Console.WriteLine("GET " + path + ": " + context.Response.StatusCode);
            }
            else
            {
                string login = null, password = null;
                string authorization = context.Request.Headers["Authorization"];
                if (authorization != null && authorization.StartsWith("Basic "))
                {
                    string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
                    int colon = pair.IndexOf(':');
                    login = colon < 0 ? pair : pair.Substring(0, colon);
                    password = colon < 0 ? "" : pair.Substring(colon + 1);
                }
                string request;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request = reader.ReadToEnd();
                string answer = Service.Call(login, password, path, request, out int status);
                Console.WriteLine("POST " + path + " " + request + " -> " + answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                body = Encoding.UTF8.GetBytes(answer);
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
