// Stand-in for the video system's client SDK (outside code): the system information session.
// SystemInfo fetches the server's system information document (a methodresponse element) over
// HTTP with Basic credentials and takes the server type, the cameras and the plugin
// configurations from it. The stand-in server in stubs/VideoServer serves such a document.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using VideoOS.Common.Proxy.Server;

namespace VideoOS.Sdk.SystemInformation
{
    /// <summary>
    /// How the credentials are presented. The stand-in sends all three as an HTTP Basic header;
    /// WindowsDefault sends the current user's name with an empty password.
    /// </summary>
    public enum AuthenticationType
    {
        Basic,
        Windows,
        WindowsDefault
    }

    /// <summary>
    /// State reported by ConnectionStateChanged.
    /// </summary>
    public enum ConnectStates
    {
        Connected,
        Disconnected
    }

    public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateChangedEventArgs e);

    /// <summary>
    /// Argument of ConnectionStateChanged.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        private readonly ConnectStates _connectionState;

        public ConnectionStateChangedEventArgs(ConnectStates connectionState)
        {
            _connectionState = connectionState;
        }

        public ConnectStates ConnectionState { get { return _connectionState; } }
    }

    /// <summary>
    /// A camera of the system, as listed by its system information document.
    /// </summary>
    public class Camera
    {
        private readonly string _name;
        private readonly string _id;

        public Camera(string name, string id)
        {
            _name = name;
            _id = id;
        }

        public string Name { get { return _name; } }

        public string Id { get { return _id; } }
    }

    /// <summary>
    /// One session with a video server. Connect reads the system information document; until
    /// it succeeds the session is not connected and holds no cameras.
    /// </summary>
    public class SystemInfo
    {
        private const int TimeoutMilliseconds = 5000;
        private const string SystemInfoPath = "/methodresponse/*";

        private XmlDocument _document;
        private string _url;
        private bool _isConnected;
        private bool _invalidated;
        private ServerTypes _serverType;
        private List<Camera> _cameras = new List<Camera>();
        private ConfigurationInfo _configurationInfo;

        public SystemInfo()
        {
        }

        public bool IsConnected { get { return _isConnected; } }

        /// <summary>
        /// True marks the session as stale (its settings changed); a successful Connect clears it.
        /// </summary>
        public bool Invalidated { get { return _invalidated; } set { _invalidated = value; } }

        public string Url { get { return _url; } }

        public ServerTypes ServerType { get { return _serverType; } }

        public List<Camera> Cameras { get { return _cameras; } }

        public ConfigurationInfo ConfigurationInfo { get { return _configurationInfo; } }

        /// <summary>
        /// The system information document (an XmlDocument), or null when not connected.
        /// </summary>
        public object GetSystemInfoXml()
        {
            return _document;
        }

        /// <summary>
        /// Fetches the document at url with the credentials. Throws a WebException when the server
        /// refuses the credentials or does not answer, and an XmlException or FormatException when
        /// the answer is not a system information document; the session is then not connected.
        /// </summary>
        public void Connect(string url, string user, string password, AuthenticationType authentication)
        {
            _isConnected = false;
            _document = null;
            _cameras = new List<Camera>();
            _configurationInfo = null;

            if (authentication == AuthenticationType.WindowsDefault)
            {
                user = Environment.UserName;
                password = "";
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;

            XmlDocument document = new XmlDocument();
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                document.Load(response.GetResponseStream());
            }

            XmlElement systemInfo = document.SelectSingleNode(SystemInfoPath) as XmlElement;
            if (systemInfo == null)
            {
                throw new FormatException("The answer of " + url + " is not a system information document.");
            }
            ServerTypes serverType = (ServerTypes)Enum.Parse(typeof(ServerTypes), systemInfo.GetAttribute("servertype"), true);

            List<Camera> cameras = new List<Camera>();
            foreach (XmlElement camera in systemInfo.SelectNodes("cameras/camera"))
            {
                cameras.Add(new Camera(camera.GetAttribute("name"), camera.GetAttribute("id")));
            }
            List<LicenseInfo> licenses = new List<LicenseInfo>();
            foreach (XmlElement plugin in systemInfo.SelectNodes("pluginconfigurations/pluginconfiguration"))
            {
                licenses.Add(new LicenseInfo(plugin.OuterXml));
            }

            _document = document;
            _url = url;
            _serverType = serverType;
            _cameras = cameras;
            _configurationInfo = new ConfigurationInfo(licenses);
            _invalidated = false;
            _isConnected = true;
        }
    }
}
