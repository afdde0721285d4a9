// Stand-in for the video system's server (outside program): its system information service.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace VideoServer
{
    /// <summary>
    /// Answers every GET on http://+:port/ that carries the Basic credentials with the system
    /// information document; other requests get 401. Prints a line per request.
    /// </summary>
    internal class SystemInfoServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _document;
        private readonly string _user;
        private readonly string _password;

        public SystemInfoServer(XmlElement methodResponse, int port, string user, string password)
        {
            _document = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + methodResponse.OuterXml);
            _user = user;
            _password = password;
            _listener.Prefixes.Add("http://+:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context = _listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                if (!HasCredentials(request.Headers["Authorization"]))
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"VideoServer\"");
                }
                else if (request.HttpMethod != "GET")
                {
                    response.StatusCode = 405;
                }
                else
                {
                    response.ContentType = "text/xml; charset=utf-8";
                    response.ContentLength64 = _document.Length;
                    response.OutputStream.Write(_document, 0, _document.Length);
                }
                Console.WriteLine("{0:HH:mm:ss} {1} {2} from {3}: {4}", DateTime.Now, request.HttpMethod, request.Url.PathAndQuery, request.RemoteEndPoint, response.StatusCode);
            }
            finally
            {
                response.Close();
            }
        }

        private bool HasCredentials(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            int colon = credentials.IndexOf(':');
            return colon >= 0 && credentials.Substring(0, colon) == _user && credentials.Substring(colon + 1) == _password;
        }
    }
}
