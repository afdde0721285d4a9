/*
 * Holds the configuration tool's in-memory settings (video servers, analytics connections and rule
 * lists) in a single lazily created DataStorage, and writes them to an XML settings file. The
 * nested info classes mark the shared instance as Updated from their setters, so an edit through
 * those properties flags unsaved changes. ServerInfo wraps an SDK SystemInfo connection. Connect
 * replaces that connection, ResetConnection invalidates it and drops the cached camera and
 * transact source lists, and those lists are rebuilt lazily on the next read.
 * UpdateTransactSources finds the transact admin port in the server's plugin configuration,
 * queries the transact web service for analytics sources and caches them. SaveXMLFile writes
 * servers, active connections, disabled connections and rule lists, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using VideoOS.SDK;
using VideoOS.Sdk.SystemInformation;
using VideoOS.Transact.Webservice;
using System.ServiceModel;
using System.Security.Cryptography;
using VideoOS.Common;
using VideoOS.Common.Proxy.Server;

namespace LantaLia
{
    public class DataStorage
    {
	    /// <summary>
	    /// One rule entry of a rule list: an object name plus an optional timestamp, each with a
	    /// type string that SaveXMLFile writes as a type attribute. Its setters are plain and do
	    /// not touch Updated.
	    /// </summary>
	    public class RuleInfo
	    {
		    private string _objectName;
		    private string _objectType;
		    private string _nowTimeStamp;
		    private string _nowTimeStampType;

		    public string ObjectName { get { return _objectName; } set { _objectName = value; } }
		    public string ObjectType { get { return _objectType; } set { _objectType = value; } }
		    public string NowTimeStamp { get { return _nowTimeStamp; } set { _nowTimeStamp = value; } }
            public string NowTimeStampType { get { return _nowTimeStampType; } set { _nowTimeStampType = value; } }
		    /// <summary>
		    /// ObjectType is assigned the fixed value "equals", so every rule built through this
		    /// constructor is saved with type "equals" on its object_name element.
		    /// </summary>
		    public RuleInfo(string objectname, string objecttype, string nowtimestamp, string nowtimestamptype)
		    {
			    ObjectName = objectname;
			    ObjectType = "equals";
			    NowTimeStamp = nowtimestamp;
			    NowTimeStampType = nowtimestamptype;
		    }

	    }

	    /// <summary>
	    /// A named rule list with a description, a priority and an ArrayList of RuleInfo. Every
	    /// setter flags the shared DataStorage as Updated.
	    /// </summary>
	    public class ListInfo
	    {
		    private string _name;
		    private string _description;
		    private string _priority;
		    private string _font;
		    private string _color;
		    private ArrayList _rules = new ArrayList();

		    public string Name { get { return _name; } set { DataStorage.GetInstance().Updated = true; _name = value; } }
		    public string Description { get { return _description; } set { DataStorage.GetInstance().Updated = true; _description = value; } }
		    public string Priority { get { return _priority; } set { DataStorage.GetInstance().Updated = true; _priority = value; } }
            public ArrayList Rules { get { return _rules; } set { DataStorage.GetInstance().Updated = true; _rules = value; } }
		    public string Font {get {return _font; } set {DataStorage.GetInstance().Updated = true; _font = value; } }
		    public string Color {get {return _color; } set { DataStorage.GetInstance().Updated = true; _color = value;} }
		    


		    /// <summary>
		    /// Assignments go through the setters, so constructing a ListInfo marks DataStorage as
		    /// Updated. CameraInfo and ConnectionInfo differ here because they assign their fields
		    /// directly.
		    /// </summary>
		    public ListInfo(string name, string description, string priority, ArrayList ruleitems)
		    {
			    Name = name;
			    Description = description;
			    Rules = ruleitems;
			    Priority = priority;
		    }

		    /// <summary>
		    /// Rules is compared by reference, so this returns true only when the caller passes the
		    /// very same ArrayList instance, not an equal copy.
		    /// </summary>
		    public bool Equals(string name, string description, string priority, ArrayList ruleitems)
		    {
			    if (this.Name == name &&
						    this.Description == description &&
                            this.Priority == priority &&
						    this.Rules == ruleitems)
					    return true;
			    else
				    return false;
		    }

		    /// <summary>
		    /// Linear scan that returns the first RuleInfo whose ObjectName matches exactly, or
		    /// null.
		    /// </summary>
		    public RuleInfo FindItem(string name)
		    {
			    foreach (RuleInfo item in Rules)
				    if (item.ObjectName == name)
					    return item;
			    return null;
		    }

		    public void RemoveListItem(string name)
		    {
			    // When no rule matches, FindItem yields null, and ArrayList.Remove then leaves the
			    // list unchanged unless the list holds a null entry.
			    Rules.Remove(FindItem(name));
		    }
		    public override string ToString()
		    {
			    return Name;
		    }
	    }

	    /// <summary>
	    /// Identifies a camera on a server by display name and Id. The Id is what GetCamera matches
	    /// on and what is saved as camera_guid.
	    /// </summary>
	    public class CameraInfo
	    {
		    private string _name;
		    private string _id;

		    public string Name { get { return _name; } set { DataStorage.GetInstance().Updated = true; _name = value; } }
		    public string Id { get { return _id; } set { DataStorage.GetInstance().Updated = true; _id = value; } }

		    /// <summary>
		    /// Fields are set directly, so creating a CameraInfo does not flag Updated; only later
		    /// property writes do.
		    /// </summary>
		    public CameraInfo(string name, string id)
		    {
			    _name = name;
			    _id = id;
		    }

		    /// <summary>
		    /// Two CameraInfo objects are equal when both Name and Id match exactly. Any
		    /// non-CameraInfo, including null, compares unequal.
		    /// </summary>
		    public override bool Equals(object obj)
		    {
				CameraInfo cameraInfo = obj as CameraInfo;
				if (cameraInfo == null)
					return false;

				return Name == cameraInfo.Name && Id == cameraInfo.Id;
		    }

		    public override string ToString()
		    {
			    return (Name);
		    }
	    }

    	/// <summary>
    	/// Signals that transact sources could not be read. The TransactSources getter and
    	/// ConnectAndUpdate catch it and carry on with whatever list is cached.
    	/// </summary>
    	public class TransactSourceException : Exception
		{
			public TransactSourceException(string message): base(message) {}
		}

	    /// <summary>
	    /// Credentials for one video server, plus its live SDK SystemInfo and lazily filled caches
	    /// of its cameras and transact sources.
	    /// </summary>
	    public class ServerInfo
	    {
		    private string _host;
		    private string _user;
		    private string _password;
		    private AuthenticationType _authentication;
		    /// <summary>
		    /// Replaced with a new instance on every Connect; ResetConnection only marks the
		    /// current instance Invalidated.
		    /// </summary>
		    private VideoOS.Sdk.SystemInformation.SystemInfo _systemInfo = new SystemInfo();
		    private List<CameraInfo> _cameraInfos;
			private List<TransactSourceInfo> _transactSources;

		    /// <summary>
		    /// Changing any connection parameter flags Updated and calls ResetConnection before
		    /// storing the value, so caches built from the old settings are dropped. Host and User
		    /// are stored trimmed.
		    /// </summary>
		    public string Host { get { return _host; } set { DataStorage.GetInstance().Updated = true; ResetConnection(); _host = value.Trim(); } }
		    public string User { get { return _user; } set { DataStorage.GetInstance().Updated = true; ResetConnection(); _user = value.Trim(); } }
		    public string Password { get { return _password; } set { DataStorage.GetInstance().Updated = true; ResetConnection(); _password = value; } }
		    public AuthenticationType Authentication { get { return _authentication; } set { DataStorage.GetInstance().Updated = true; ResetConnection(); _authentication = value; } }
		    public bool IsConnected { get { return _systemInfo.IsConnected; } }
		    /// <summary>
		    /// Built on the first read after creation or reset. When connected, it copies every SDK
		    /// camera into a CameraInfo. When not connected, the empty list is cached and returned
		    /// until ResetConnection clears it.
		    /// </summary>
		    public List<CameraInfo> CameraInfos
		    {
			    get
			    {
				    if (_cameraInfos == null)
				    {
					    _cameraInfos = new List<CameraInfo>();
					    lock (_cameraInfos)
					    {
						    if (IsConnected)
						    {
							    foreach (VideoOS.Sdk.SystemInformation.Camera cam in _systemInfo.Cameras)
								    _cameraInfos.Add(new CameraInfo(cam.Name, cam.Id));
						    }
					    }
					    return _cameraInfos;
				    }
				    else
					    lock (_cameraInfos)
						    return _cameraInfos;
			    }
		    }
		    /// <summary>
		    /// On the first read this runs UpdateTransactSources and swallows its
		    /// TransactSourceException. That method creates the list before it can throw, so the
		    /// result is an empty or partly filled list rather than null.
		    /// </summary>
		    public List<TransactSourceInfo> TransactSources
		    {
				get
				{
					if (_transactSources == null)
					{
						try
						{
							UpdateTransactSources();
						}
						catch (TransactSourceException) { }
						return _transactSources;
					}
					else
					{
						lock (_transactSources)
							return _transactSources;
					}
				}
		    }
		    
		    public SystemInfo SystemInfo
		    {
			    get
			    {
				    return _systemInfo;
			    }
		    }

		    /// <summary>
		    /// Assigns fields directly, so construction neither flags Updated nor resets anything.
		    /// server and user must be non-null because they are trimmed.
		    /// </summary>
		    public ServerInfo(string server, string user, string password, AuthenticationType authentication)
		    {
			    _host = server.Trim();
			    _user = user.Trim();
			    _password = password;
			    _authentication = authentication;
		    }

		    /// <summary>
		    /// Shows the host alone when connected; otherwise shows the host followed by the
		    /// not-connected resource text in brackets.
		    /// </summary>
		    public override string ToString()
		    {
			    if (!IsConnected)
				    return string.Format("{0} - [{1}]", Host, Configuration.Properties.Resources.ServerNotConnected);
			    else
				    return Host;
		    }


		    /// <summary>
		    /// Marks the current SystemInfo Invalidated and nulls both caches, so the next
		    /// CameraInfos or TransactSources read rebuilds them from the connection.
		    /// </summary>
		    public void ResetConnection()
		    {
			    lock (_systemInfo)
			    {
				    _systemInfo.Invalidated = true;
			    }
			    if (_cameraInfos != null)
				    lock (_cameraInfos)
					    _cameraInfos = null;
				if (_transactSources != null)
					lock (_transactSources)
						_transactSources = null;
		    }

			/// <summary>
			/// Connects, then refreshes transact sources. A TransactSourceException is ignored,
			/// which leaves the sources list empty or partial while the server connection stands.
			/// </summary>
			public void ConnectAndUpdate()
			{
				Connect();
				try
				{
					UpdateTransactSources();
				}
				catch(TransactSourceException) {} // not a fatal error
			}

		    /// <summary>
		    /// ResetConnection runs first to drop caches built on the old connection; then a new
		    /// SystemInfo is created and connected. Any exception from SystemInfo.Connect is
		    /// discarded, so callers learn of a failure only through IsConnected.
		    /// </summary>
		    public void Connect()
		    {
			    lock (_systemInfo)
			    {
				    ResetConnection();
				    _systemInfo = new VideoOS.Sdk.SystemInformation.SystemInfo();
				    lock (_systemInfo)
				    {
					    try
					    {
						    _systemInfo.Connect(_host, _user, _password, _authentication);
					    }
					    catch (Exception) { }
				    }
			    }
		    }

			public void UpdateTransactSources()
			{
				// The list object is kept and cleared rather than replaced, so code already
				// holding it sees the refreshed contents.
				if (_transactSources == null)
					_transactSources = new List<TransactSourceInfo>();

				lock (_transactSources)
				{
					_transactSources.Clear();
					// Throwing after Clear leaves an empty list cached, which the TransactSources
					// getter then returns.
					if(!IsConnected)
						throw new TransactSourceException(Configuration.Properties.Resources.ServerConnectionFailed);
				
					string port = GetTransactPort(_systemInfo);
					Uri uri = new Uri(_systemInfo.Url);

					// Built from the scheme http, the host part of the server's Url, a colon and
					// the port only when GetTransactPort returned a non-empty value, and the path
					// /Admin.
					string transactUrl = "http://" + uri.Host + (!String.IsNullOrEmpty(port) ? ":" + port : "") + "/Admin";
					TransactAdminWebServiceClient transactClient = null;
					try
					{
						EndpointAddress endpointAddress = new EndpointAddress(transactUrl);
						BasicHttpBinding ws = new BasicHttpBinding();
						// 2097152 is 2 × 1024 × 1024 bytes, the largest reply this binding will
						// accept.
						ws.MaxReceivedMessageSize = 2097152; // Fix for big transactsources
						transactClient = new TransactAdminWebServiceClient(ws,endpointAddress);
						
						// The service's own Id is passed through EncryptTransactID, and that
						// result is sent as the first argument of every later call on this client.
						string transactId = EncryptTransactID(transactClient.GetId().ToString());
						WSTransactProvider[] transactProviders = transactClient.GetProviders(transactId);

						foreach (WSTransactProvider transactProvider in transactProviders)
						{
							// Only the provider with this name, compared ignoring case, is
							// queried; sources under other providers are not listed.
							if (transactProvider.Name.Equals("Analytics Transact provider",StringComparison.OrdinalIgnoreCase))
							{
								WSTransactSource[] transactSources = transactClient.GetSourcesForProvider(transactId, transactProvider.Id);
								foreach (WSTransactSource transactSource in transactSources)
								{
									WSTransactConfiguration transactConfig = transactClient.GetConfiguration(transactId, transactSource.Id);
									// Sources whose configuration Id is Guid.Empty are skipped, so
									// they never appear in the list.
									if (transactConfig.Id != Guid.Empty)
									{
										WSTransactProperty[] transactProperties = transactClient.GetPropertiesForConfiguration(transactId,transactProvider.Id,transactConfig.Id);
										string portnumber = "";
										// Takes the first PortNumber property. When none exists,
										// the source is still added with an empty port.
										foreach (WSTransactProperty property in transactProperties)
											if (property.Key == "PortNumber")
											{
												portnumber = property.Value;
												break;
											}
											
										_transactSources.Add(new TransactSourceInfo(transactSource.Name, transactSource.Id.ToString(), portnumber));
									}
								}
							}
						}
					}
					catch(Exception ex) 
					{
						// Every failure inside the web-service exchange is rewrapped, so callers
						// only need to catch TransactSourceException. The message adds a resource
						// text formatted with the admin port.
						throw new TransactSourceException(ex.Message + "\n\n" + System.String.Format(Configuration.Properties.Resources.TransactErrorMessage, port));
					}
					finally
					{
						// CloseOrAbort runs on success and on failure, so the client channel is
						// released either way.
						if (transactClient != null)
							transactClient.CloseOrAbort();
					}
				}
			}

			/// <summary>
			/// Finds the transact plugin's admin port in the server's configuration, which is read
			/// differently per server type. Proxy servers expose a system-info XML document; Direct
			/// servers carry plugin configuration XML in their license data. The port attribute of
			/// the first matching connection element is returned; no match, or any other server
			/// type, ends in TransactSourceException.
			/// </summary>
			private string GetTransactPort(SystemInfo systemInfo)
			{
				lock (systemInfo)
				{
					if (systemInfo.ServerType == ServerTypes.Proxy)
					{
						System.Xml.XmlDocument xmlDocument = (XmlDocument)systemInfo.GetSystemInfoXml();
						if (xmlDocument == null)
							throw new TransactSourceException(Configuration.Properties.Resources.ServerConnectionFailed);

						foreach (System.Xml.XmlNode xmlNode in xmlDocument.SelectNodes("/methodresponse/*/pluginconfigurations/pluginconfiguration"))
						{
							System.Xml.XmlAttribute plugin = xmlNode.Attributes["plugin"];
							// A matching plugin without a connection element does not stop the
							// search; the loop moves on to the next plugin configuration.
							if (plugin != null && plugin.Value.Equals("VideoOS.RemoteClient.Plugin.Transact\\TransactPlugin"))
							{
								System.Xml.XmlNode connection = xmlNode.SelectSingleNode("transactplugin/connections/connection");
								if (connection != null)
								{
									String port = connection.Attributes["port"].Value;
									return port;
								}
							}
						}
					}
					else if (systemInfo.ServerType == ServerTypes.Direct)
					{
						ConfigurationInfo configurationInfo = systemInfo.ConfigurationInfo;
						if (configurationInfo == null)
							throw new TransactSourceException(Configuration.Properties.Resources.ServerConnectionFailed);

						foreach (LicenseInfo licenseInfo in configurationInfo.Licenses)
						{
							// Contains acts as a pre-filter, so only license data that mentions
							// the plugin is parsed as XML.
							if (licenseInfo.Data.Contains("VideoOS.RemoteClient.Plugin.Transact\\TransactPlugin"))
							{
								XmlDocument doc = new XmlDocument();
								doc.LoadXml(licenseInfo.Data);
								XmlNode connectionNode = doc.SelectSingleNode("pluginconfiguration/transactplugin/connections/connection");
								if (connectionNode != null)
								{				
									String port = connectionNode.Attributes["port"].Value;
									return port;
								}
							}
						}
					}
				}
				throw new TransactSourceException(Configuration.Properties.Resources.TestTransactionProviderNoPluginInfo);
			}

			/// <summary>
			/// The UTF-8 bytes of id go through MD5, and the 16-byte digest is returned
			/// Base64-encoded, which is always 24 characters.
			/// </summary>
			private string EncryptTransactID(string id)
			{
				
				MD5CryptoServiceProvider MD5CSP = new MD5CryptoServiceProvider();
				byte[] inputData = System.Text.Encoding.UTF8.GetBytes(id);
				byte[] output = MD5CSP.ComputeHash(inputData);
				MD5CSP.Clear();
				return Convert.ToBase64String(output);
			}
	    }

		/// <summary>
		/// Identifies one analytics transact source by name, service Id and port. Its
		/// auto-properties do not flag Updated.
		/// </summary>
		public class TransactSourceInfo
		{
			public string Name { get; set; }
			public string Id { get; set; }
			public string Port { get; set; }

			public TransactSourceInfo(string name, string id, string port)
			{
				Name = name;
				Id = id;
				Port = port;
			}

			/// <summary>
			/// Equal only when Name, Id and Port all match exactly; null and other types compare
			/// unequal.
			/// </summary>
			public override bool Equals(object obj)
			{
				TransactSourceInfo transactSourceInfo = obj as TransactSourceInfo;
				if (transactSourceInfo == null)
					return false;

				return Name == transactSourceInfo.Name && Id == transactSourceInfo.Id && Port == transactSourceInfo.Port;
			}

			public override string ToString() {return (Name);}
		}

	    /// <summary>
	    /// One analytics connection. It ties a camera on a server to a transact source, a threshold
	    /// and a set of rule list names, and it is saved under Connections or DisabledConnections
	    /// according to Active.
	    /// </summary>
	    public class ConnectionInfo
	    {
		    private string _name;
		    private bool _active;
		    private string _location;
		    private bool _includeAlertImage;
		    private ArrayList _ruleLists = new ArrayList();
		    private CameraInfo _cameraInfo;
		    private ServerInfo _serverInfo;
		    private TransactSourceInfo _transactSourceInfo;
		    /// <summary>
		    /// Starts at ConfToolGlobals.DefaultThreshold, but the constructor overwrites it with
		    /// its threshold argument.
		    /// </summary>
		    private string _threshold = ConfToolGlobals.DefaultThreshold;

    		public string Name { get { return _name; } set { DataStorage.GetInstance().Updated = true; _name = value; } }
    		public bool Active { get { return _active; } set { DataStorage.GetInstance().Updated = true; _active = value; } }

    		public string Location { get { return _location; } set { DataStorage.GetInstance().Updated = true; _location = value; } }
    		public string Threshold { get { return _threshold; } set { DataStorage.GetInstance().Updated = true; _threshold = value; } }
    		public bool IncludeAlertImage { get { return _includeAlertImage; } set { DataStorage.GetInstance().Updated = true; _includeAlertImage = value; } }

    		/// <summary>
    		/// Holds rule list names as strings, which WriteConnection writes as associated_lists
    		/// entries.
    		/// </summary>
    		public ArrayList RuleLists { get { return _ruleLists; } set { DataStorage.GetInstance().Updated = true; _ruleLists = value; } }

    		public CameraInfo CameraInfo { get { return _cameraInfo; } set { DataStorage.GetInstance().Updated = true; _cameraInfo = value; } }
    		/// <summary>
    		/// Replacing the server clears the camera, because a CameraInfo only identifies a
    		/// camera on the server it came from.
    		/// </summary>
    		public ServerInfo ServerInfo { get { return _serverInfo; } set { DataStorage.GetInstance().Updated = true; _cameraInfo = null; _serverInfo = value; } }
			public TransactSourceInfo TransactSource { get { return _transactSourceInfo; } set { DataStorage.GetInstance().Updated = true; _transactSourceInfo = value; } }

		    /// <summary>
		    /// Fields are set directly, so constructing does not flag Updated. Without a server,
		    /// any camera and transact source passed in are discarded.
		    /// </summary>
		    public ConnectionInfo(string name, bool active, string location, string threshold, bool includeAlertImage, ArrayList ruleLists, CameraInfo cameraInfo, ServerInfo serverInfo, TransactSourceInfo transactSourceInfo)
		    {
			    _name = name;
			    _active = active;
			    _location = location;
			    _threshold = threshold;
			    _includeAlertImage = includeAlertImage;
			    _ruleLists = ruleLists;

			    _serverInfo = serverInfo;
			    _cameraInfo = serverInfo == null ? null : cameraInfo;
				_transactSourceInfo = serverInfo == null ? null : transactSourceInfo;
		    }
		    /// <summary>
		    /// Resolves the stored CameraInfo to the live SDK camera by Id. Returns null when there
		    /// is no camera or server, when the server is not connected, or when no camera has that
		    /// Id.
		    /// </summary>
		    public VideoOS.Sdk.SystemInformation.Camera GetCamera()
		    {
			    if ((CameraInfo != null) && (ServerInfo != null) && (ServerInfo.IsConnected))
			    {
				    foreach (VideoOS.Sdk.SystemInformation.Camera a in ServerInfo.SystemInfo.Cameras)
				    {
					    if (a.Id == CameraInfo.Id)
					    {
						    return a;
					    }
				    }
			    }
			    return null;
		    }
		
	    }

        const int MAX_FILE_SIZE = 10 * 1024 * 1024; // 10 megabytes
	    private int _AllowedConnections;
	    private string _analyticserverguid;
	    private bool _updated;


	    /// <summary>
	    /// Hold ServerInfo, ConnectionInfo and ListInfo objects. The Add methods refuse a name that
	    /// is already present.
	    /// </summary>
	    private ArrayList _lists = new ArrayList();
	    private ArrayList _servers = new ArrayList();
	    private ArrayList _connections = new ArrayList();
	    /// <summary>
	    /// Both start empty, and SaveXMLFile writes each one only when it is non-empty.
	    /// </summary>
	    private string _clk = "";
	    private string _slc = "";

	    /// <summary>
	    /// Unlike the other settings, setting this does not flag Updated.
	    /// </summary>
	    public string SoftwareLicenseCode
	    { 
		    get 
		    {
			    return _slc;
		    }
		    set 
		    {
			    _slc = value;
		    }
	    }

	    public string ConnectionLicenseKey
	    {
		    get
		    {
			    return _clk;
		    }
		    set
		    {
			    DataStorage.GetInstance().Updated = true;
			    _clk = value;
		    }
	    }

	    public int AllowedConnections
	    {
		    get
		    {
			    return _AllowedConnections;
		    }
		    set
		    {
			    DataStorage.GetInstance().Updated = true;
			    _AllowedConnections = value;
		    }
	    }
	    public string Analyticserverguid
	    {
		    get
		    {
			    return _analyticserverguid;
		    }
		    set
		    {
			    DataStorage.GetInstance().Updated = true;
			    _analyticserverguid = value;
		    }
	    }
	    /// <summary>
	    /// Set to true by every tracked setter in this file and cleared by Initialize.
	    /// </summary>
	    public bool Updated
	    {
		    get
		    {
			    return _updated;
		    }
		    set
		    {
			    _updated = value;
		    }
	    }
	    public ArrayList Servers
	    {
		    get
		    {
			    return _servers;
		    }
	    }
	    public ArrayList Connections
	    {
		    get
		    {
			    return _connections;
		    }
	    }
	    public ArrayList Lists
	    {
		    get
		    {
			    return _lists;
		    }
	    }

	    /// <summary>
	    /// Protected, so instances are obtained through GetInstance.
	    /// </summary>
	    protected DataStorage()
	    {
	    }

	    /// <summary>
	    /// The Analyticserverguid setter flags Updated, so Updated must be cleared after it.
	    /// Reversing these two lines would leave a new store marked as changed.
	    /// </summary>
	    private void Initialize()
	    {
		    Analyticserverguid = "";
		    Updated = false;


	    }

	    private static DataStorage _instance;

	    /// <summary>
	    /// _instance is assigned before Initialize runs. The setters inside Initialize call
	    /// GetInstance themselves, so they get this same object instead of creating another.
	    /// </summary>
	    public static DataStorage GetInstance()
	    {
		    if (_instance == null)
		    {
			    _instance = new DataStorage();
			    _instance.Initialize();
		    }
		    return _instance;
	    }

	    /// <summary>
	    /// Returns the first server whose Host equals name exactly, or null.
	    /// </summary>
	    public ServerInfo FindServer(string name)
	    {
		    foreach (ServerInfo s in _servers)
			    if (s.Host == name)
				    return s;
		    return null;
	    }

	    /// <summary>
	    /// Host can change through its setter without the check in AddServer, so more than one
	    /// server can share a name; this method counts them.
	    /// </summary>
	    public int GetServerCount(string name)
	    {
		    int count = 0;
		    foreach (ServerInfo s in _servers)
		    {
			    if (s.Host == name)
				    count++;
		    }
		    return count;
	    }

	    /// <summary>
	    /// Returns null and adds nothing when FindServer already finds this name; otherwise stores
	    /// and returns the new ServerInfo.
	    /// </summary>
	    public ServerInfo AddServer(string server, string user, string password, VideoOS.Sdk.SystemInformation.AuthenticationType authentication)
	    {
		    if (FindServer(server) == null)
		    {
			    Updated = true;
			    ServerInfo si = new ServerInfo(server, user, password, authentication);
			    _servers.Add(si);
			    return si;
		    }
		    return null;
	    }

	    /// <summary>
	    /// Updated is flagged even when no server matched and nothing was removed.
	    /// </summary>
	    public void RemoveServer(string name)
	    {
		    _servers.Remove(FindServer(name));
		    Updated = true;
	    }

	    public ConnectionInfo FindConnection(string name)
	    {
		    foreach (ConnectionInfo c in _connections)
			    if (c.Name == name)
				    return c;
		    return null;
	    }

	    /// <summary>
	    /// Counts rather than finds, because renaming through the Name setter bypasses the
	    /// uniqueness check in AddConnection.
	    /// </summary>
	    public int GetConnectionCount(string name)
	    {
		    int count = 0;

		    foreach (ConnectionInfo c in _connections)
		    {
			    if (c.Name == name)
				    count++;
		    }

		    return count;
	    }

        /// <summary>
        /// Returns null and adds nothing when the name is already used. Otherwise it stores a new
        /// ConnectionInfo, whose constructor drops the camera and transact source if serverInfo is
        /// null.
        /// </summary>
        public ConnectionInfo AddConnection(string name, bool active, string location, string threshold, bool includeAlertImage, ArrayList ruleLists, CameraInfo cameraInfo, ServerInfo serverInfo, TransactSourceInfo transactSourceInfo)
	    {
		    if (FindConnection(name) == null)
		    {
			    Updated = true;

                ConnectionInfo ci = new ConnectionInfo(name, active, location, threshold, includeAlertImage, ruleLists, cameraInfo, serverInfo, transactSourceInfo);

			    _connections.Add(ci);
			    return ci;
		    }
		    return null;
	    }

	    public void RemoveConnection(string name)
	    {
		    // Updated is flagged even when no connection matched.
		    _connections.Remove(FindConnection(name));
		    Updated = true;
	    }

	    /// <summary>
	    /// Counts connections with Active set; these are the ones SaveXMLFile writes under
	    /// Connections.
	    /// </summary>
	    public int GetActiveConnectionCount()
	    {
		    int iActiveCount = 0;
		    foreach (ConnectionInfo ci in _connections)
		    {
			    if (ci.Active)
				    iActiveCount++;
		    }
		    return iActiveCount;
	    }

        /// <summary>
        /// Returns null without adding when a list with this name exists. The ListInfo
        /// constructor's setters flag Updated as well, before the explicit assignment below.
        /// </summary>
        public ListInfo AddList(string name, string description, string priority, ArrayList items)
        {
            if (FindList(name) == null)
            {
                ListInfo li = new ListInfo(name, description, priority, items);
                _lists.Add(li);
                Updated = true;
                return li;
            }
            return null;
        }

        public ListInfo FindList(string name)
        {
            foreach (ListInfo l in _lists)
                if (l.Name == name)
                    return l;
            return null;
        }

        public int GetListCount(string name)
        {
            int count = 0;
            foreach (ListInfo l in _lists)
            {
                if (l.Name == name)
                    count++;
            }
            return count;
        }

        public void RemoveList(string name)
        {
            _lists.Remove(FindList(name));
            Updated = true;
        }

        /// <summary>
        /// Reads one list item per non-empty line. A missing file gives an empty list. A file
        /// larger than MAX_FILE_SIZE bytes shows a warning and also gives an empty list.
        /// </summary>
        public List<string> ReadListItems(string filename)
        {
            List<string> list = new List<string>();

            if (File.Exists(filename))
            {
                using (StreamReader objReader = File.OpenText(filename))
                {
                    if (objReader.BaseStream.Length > MAX_FILE_SIZE)
                    {
                        // The limit is shown in megabytes: 10 × 1024 × 1024 divided by 1024 × 1024
                        // gives 10.
                        string text = string.Format(Configuration.Properties.Resources.FileTooLarge, (MAX_FILE_SIZE / (1024 * 1024)));
                        MessageBox.Show(text, Configuration.Properties.Resources.FileTooLargeCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                    }
                    else
                    {
                        while (!objReader.EndOfStream)
                        {
                            String item = objReader.ReadLine();
                            if (!string.IsNullOrEmpty(item))
                                list.Add(item);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Writes the whole store to the settings file under ConfigurationPath. First the file is
        /// created and deleted; if that throws, the error is shown and nothing is written. The root
        /// element holds the server guid, then Servers, Connections, DisabledConnections and, when
        /// any lists exist, RuleLists.
        /// </summary>
        public void SaveXMLFile()
        {
            string xmlfilename = "";

            try
            {
                Directory.CreateDirectory(ConfToolGlobals.ConfigurationPath);

                xmlfilename = Path.Combine(ConfToolGlobals.ConfigurationPath, ConfToolGlobals.ConfigurationFile);

                using (File.CreateText(xmlfilename))
                {
                    // Just to be sure its ok..
                }

                // The probe file is removed, so the XmlTextWriter below creates the file afresh.
                File.Delete(xmlfilename);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }

            XmlTextWriter tw = new XmlTextWriter(xmlfilename, null);

            try
            {
                tw.Formatting = Formatting.Indented;

                tw.WriteStartDocument();

                tw.WriteStartElement("AnalyticsSettings");

                // A store without a guid gets a new one on its first save, and this also flags
                // Updated through the setter.
                if (Analyticserverguid == "")
                    Analyticserverguid = Guid.NewGuid().ToString();

                tw.WriteElementString("analytics_server_guid", Analyticserverguid);
                
                tw.WriteStartElement("Servers");

                foreach (ServerInfo si in _servers)
                {
                    SaveServer(tw, si);
                }

                tw.WriteEndElement();

                tw.WriteStartElement("Connections");

                // Empty license values are left out of the Connections element.
                if (ConnectionLicenseKey != "")
                    tw.WriteElementString("connection_license_key", ConnectionLicenseKey);

                if (SoftwareLicenseCode != "")
                    tw.WriteElementString("software_license_code", SoftwareLicenseCode);

                // Connections are split across two elements by Active, with active ones first.
                // Each is written by WriteConnection.
                foreach (ConnectionInfo ci in _connections)
                {
                    if (ci.Active)
                        WriteConnection(tw, ci);
                }

                tw.WriteEndElement();

                tw.WriteStartElement("DisabledConnections");

                foreach (ConnectionInfo ci in _connections)
                {
                    if (!ci.Active)
                        WriteConnection(tw, ci);
                }

                tw.WriteEndElement();

                if (_lists.Count > 0)
                {
                    tw.WriteStartElement("RuleLists");

                    foreach (ListInfo li in _lists)
                    {
                        tw.WriteStartElement("RuleList");
                        tw.WriteAttributeString("name", li.Name);
                        tw.WriteElementString("description", li.Description);
                        tw.WriteElementString("priority", li.Priority);

                        // Rules with a null or empty ObjectName are skipped. A now_time_stamp
                        // element is added only when NowTimeStamp is not the empty string.
                        foreach (RuleInfo item in li.Rules)
                            if (item.ObjectName != "" && item.ObjectName != null)
                            {
                                tw.WriteStartElement("rule");

                                tw.WriteStartElement("object_name");
                                tw.WriteAttributeString("type",item.ObjectType);
                                tw.WriteString(item.ObjectName);
                                tw.WriteEndElement();

                                if (item.NowTimeStamp != "")
                                {
                                    tw.WriteStartElement("now_time_stamp");                                
                                    tw.WriteAttributeString("type",item.NowTimeStampType);
                                    tw.WriteString(item.NowTimeStamp);
                                    tw.WriteEndElement();
                                }

                                tw.WriteEndElement();
                            }
                        tw.WriteEndElement();
                    }

                    tw.WriteEndElement();
                }

                tw.WriteEndDocument();

                tw.Flush();

                tw.Close();
            }
            catch (Exception e)
            {
                // The writer is closed on failure too, so the file handle is released before the
                // message is shown.
                tw.Close();

                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Writes host, user, password and authentication as sibling elements into whatever element
        /// is open, so SaveServer and WriteConnection can both use it. A non-empty password is
        /// written only in its Crypto.Encrypt form with ConfToolGlobals.EncryptionKey; an empty one
        /// is written empty.
        /// </summary>
        private void SaveServerInfo(XmlTextWriter tw, ServerInfo serverInfo)
        {
            tw.WriteElementString("image_server_url", serverInfo.Host);
            tw.WriteElementString("image_server_userid", serverInfo.User);
            
            string password;
            if (serverInfo.Password != "")
            {
                Crypto crypto = new Crypto();
                password = crypto.Encrypt(serverInfo.Password, ConfToolGlobals.EncryptionKey);
            }
            else
            {
                password = "";
            }
            tw.WriteElementString("image_server_password", password);
            // Only Basic, Windows and WindowsDefault produce an element. Any other value writes no
            // image_server_authentication element.
            switch (serverInfo.Authentication)
            {
                case AuthenticationType.Basic:
                    tw.WriteElementString("image_server_authentication", "Basic");
                    break;
                case AuthenticationType.Windows:
                    tw.WriteElementString("image_server_authentication", "Windows");
                    break;
                case AuthenticationType.WindowsDefault:
                    tw.WriteElementString("image_server_authentication", "WindowsDefault");
                    break;
            }
        }

        /// <summary>
        /// Write xml field to tw.
        /// </summary>
        private void SaveServer(XmlTextWriter tw, ServerInfo serverInfo)
        {
            tw.WriteStartElement("Server");
            SaveServerInfo(tw, serverInfo);                
            tw.WriteEndElement();
        }

        /// <summary>
        /// Writes one Connection element named after the connection. Camera elements appear only
        /// when a camera is set, and transact elements only when a source is set. Server details
        /// and associated_lists are written only when a server is assigned, so the rule list names
        /// of a connection without a server are not saved.
        /// </summary>
        public void WriteConnection(XmlTextWriter tw, ConnectionInfo connectioninfo)
        {
            tw.WriteStartElement("Connection");

            tw.WriteAttributeString("name", connectioninfo.Name);



            if ((connectioninfo.CameraInfo != null))
            {
                tw.WriteElementString("camera_guid", connectioninfo.CameraInfo.Id);
                tw.WriteElementString("camera_name", connectioninfo.CameraInfo.Name);
            }

            tw.WriteElementString("camera_location", connectioninfo.Location);
            tw.WriteElementString("threshold", connectioninfo.Threshold);
            tw.WriteElementString("include_alert_image", connectioninfo.IncludeAlertImage ? "true" : "false");

			if (connectioninfo.TransactSource != null)
			{
				tw.WriteElementString("transact_name", connectioninfo.TransactSource.Name);
				tw.WriteElementString("transact_port", connectioninfo.TransactSource.Port);
				tw.WriteElementString("transact_source", connectioninfo.TransactSource.Id);
			}

			if ((connectioninfo.ServerInfo != null))
            {
                SaveServerInfo(tw,connectioninfo.ServerInfo);

                if (connectioninfo.RuleLists != null)
                {
                    tw.WriteStartElement("associated_lists");

                    // Each entry is cast to string, so RuleLists is expected to hold list names
                    // only.
                    foreach (String list in connectioninfo.RuleLists)
                    {
                        tw.WriteStartElement("list");
                        tw.WriteAttributeString("name", list);
                        tw.WriteEndElement();
                    }

                    tw.WriteEndElement();
                }
            }
            tw.WriteEndElement();

        }
	}
}
