/*
 * Stand-in for the servers the program talks to (GISM, GS1, licence server, update server): one
 * HttpListener on 127.0.0.1 that hands each request to the service named by the first part of its
 * path. Tests start it in-process (new HostServer(folder).Start(port) ... Stop()); Program.Main does
 * the same for the console. Each service keeps its data in a subfolder of the data folder.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Hosts
{
    public class HostServer
    {
        private readonly GismHost _gism;
        private readonly Gs1Host _gs1;
        private readonly LicenseHost _license;
        private readonly UpdateHost _update;
        private HttpListener _listener;
        private Thread _thread;

        /// <param name="dataFolder">Папка данных: gism/, gs1/, update/</param>
        public HostServer(string dataFolder)
        {
            _gs1 = new Gs1Host(Path.Combine(dataFolder, "gs1"));
            _gism = new GismHost(Path.Combine(dataFolder, "gism"), _gs1.FindProduct);
            _license = new LicenseHost();
            _update = new UpdateHost(Path.Combine(dataFolder, "update"));
        }

        public int Port { get; private set; }

        /// <summary>
        /// http://127.0.0.1:port/
        /// </summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public void Start(int port)
        {
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Hosts" };
            _thread.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener?.Close();
            _listener = null;
        }

        private void Listen()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Остановлен.
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                var slash = path.IndexOf('/');
                var service = slash < 0 ? path : path.Substring(0, slash);
                var rest = slash < 0 ? "" : Uri.UnescapeDataString(path.Substring(slash + 1));
                switch (service)
                {
                    case "gism":
                        _gism.Handle(context, rest);
                        break;
                    case "gs1":
                        _gs1.Handle(context, rest);
                        break;
                    case "license":
                        _license.Handle(context);
                        break;
                    case "update":
                        _update.Handle(context, rest, BaseUrl + "update/");
                        break;
                    default:
                        Reply(context, 404, "text/plain", "Нет такого сервиса: " + service);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    Reply(context, 500, "text/plain", ex.Message);
                }
                catch (Exception)
                {
                    // Ответ уже начат или соединение закрыто.
                }
            }
        }

        internal static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            Reply(context, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        internal static void Reply(HttpListenerContext context, XElement xml)
        {
            Reply(context, 200, "application/xml", xml.ToString());
        }

        internal static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        internal static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        internal static string ReadText(HttpListenerRequest request)
        {
            return Encoding.UTF8.GetString(ReadBody(request)).TrimStart('\uFEFF');
        }
    }
}
