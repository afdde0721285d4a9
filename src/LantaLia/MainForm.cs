/*
 * Main window of the configuration tool. GetInstance builds it once: it creates four group nodes
 * in the tree, loads servers, connections, rule lists and a license entry from the XML
 * configuration file, and connects each server on a worker thread that has a time limit. Selecting
 * a tree node shows that node's Contents panel in the right pane. Edits are kept in the
 * DataStorage singleton, and SaveConfigurationFile writes them and marks the service as needing a
 * restart. A background poll reads the Windows service state every half second and passes it to
 * UpdateServiceStatus, which sets the status bar and the start, stop and restart commands. Closing
 * the form offers to save and restart, then aborts the poll thread.
 */
using System;
using System.Collections; 
using System.ComponentModel; 
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.ServiceProcess;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;

using VideoOS.Sdk;
using VideoOS.Analytics.Config;
using VideoOS.SDK;
using LantaLia.UserControls;
using LantaLia.Configuration;

namespace LantaLia
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Win32 message numbers that the Edit commands send to the focused control's handle. Cut,
		/// copy, paste and delete therefore work on any native control that handles them, not only
		/// on TextBox.
		/// </summary>
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_CUT = 0x0300;
		private const int WM_COPY = 0x0301;
		private const int WM_PASTE = 0x0302;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The group nodes are created by InilializeSetupViewer. Every parse method and every add
		/// handler appends under them, so they must be set before ReadXMLFile or any add command
		/// runs.
		/// </summary>
		private AppControls.ServerGroupTreeNode _serverGroupNode= null;
		private AppControls.ListGroupTreeNode _listGroupNode = null;
		private AppControls.ConnectionGroupTreeNode _connectionGroupNode = null;
        private AppControls.LicenseGroupTreeNode _licenseGroupNode = null;
		/// <summary>
		/// Holds the DataStorage.Updated value last shown in the title. It starts true, and
		/// Initilize clears Updated to false, so the first UpdateTitlebar call sees a difference
		/// and redraws the title.
		/// </summary>
		private bool _dataUpdated = true;
		private bool _updatedSinceLaunch = false;
		/// <summary>
		/// Set by every SaveConfigurationFile, and by the Intrada update event while the service
		/// runs. StartServer and RestartServer clear it. UpdateServiceStatus reads it to choose the
		/// needs-restart text and icon, and SaveAndRestart reads it to decide whether to offer a
		/// restart.
		/// </summary>
		private bool _serverNeedsRestart = false;
		/// <summary>
		/// This is the same singleton that the add handlers reach through
		/// DataStorage.GetInstance(), so both paths read and change one model.
		/// </summary>
		private DataStorage _dataStore = DataStorage.GetInstance();
		private delegate void ServerReconnectDelegate();
		private delegate void ServerTimeoutDelegate();
		/// <summary>
		/// The thread runs UpdateServiceStatusThread in an endless loop. It is not marked as a
		/// background thread, so only the Abort in MainForm_FormClosed ends it.
		/// </summary>
		private System.Threading.Thread _serviceUpdateThread;
		private delegate void UpdateServiceStatusCallback(ServiceStatus status);
		/// <summary>
		/// Gives the seconds InvokeAndWait allows for each server connect. A cached value of zero
		/// in _invokeAndWaitInterval means the setting has not been read yet.
		/// </summary>
		private int _invokeAndWaitDefaultInterval = 10;
		private int _invokeAndWaitInterval = 0;
		public bool ServerNeedsRestart { get { return _serverNeedsRestart; } set { _serverNeedsRestart = value; } }
		public bool DataUpdated { get { return _dataUpdated; } set { _dataUpdated = value; } }
		public bool UpdatedSinceLaunch { get { return _updatedSinceLaunch; } set { _updatedSinceLaunch = value; } }
		public AppControls.ConfTreeView TreeView { get { return _setupViewer; } }
		private int InvokeAndWaitInterval { get {
													// The InvokeAndWaitInterval app setting is read once
													// and cached. If the setting is missing or not a
													// number, TryParse fails and the default of 10 is
													// used. A setting of 0 parses, is returned as 0, and
													// is read again on the next call because the cache
													// still looks unread.
													if (_invokeAndWaitInterval == 0)
													{
														string intervalVal = ConfigurationManager.AppSettings["InvokeAndWaitInterval"];
														if (!Int32.TryParse(intervalVal, out _invokeAndWaitInterval))
															_invokeAndWaitInterval = _invokeAndWaitDefaultInterval;
													}
													return _invokeAndWaitInterval;
												}  }
		/// <summary>
		/// The constructor is protected and empty. The controls are built by Initilize, which
		/// GetInstance calls right after construction.
		/// </summary>
		protected MainForm()
		{
		}
		/// <summary>
		/// Order matters. The group nodes must exist before ReadXMLFile, because parsing adds tree
		/// nodes under them. Servers must be loaded before RefreshConnections can connect them. The
		/// poll thread is set up last because it writes to controls created by InitializeComponent.
		/// </summary>
		private void Initilize()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Mono lays the tool strip panel out as one row while the menu strip sizes itself,
			// which hides one of the two strips, and leaves the tool strip's buttons where its
			// first layout put them, out of reach of the mouse.
			_menuStrip.AutoSize = false;
			_toolStrip.PerformLayout();
			InilializeSetupViewer();
			Icon = ConfToolGlobals.ApplicationIcon;
			ReadXMLFile();
			RefreshConnections(true);
			_licenseGroupNode.AddLicense("");
			// Make sure the current set node is expanded by default
			_licenseGroupNode.Expand();
			_setupViewer.Focus();

            // Clearing the flag after loading makes the title bar and the close prompt start from
            // an unchanged state.
            _dataStore.Updated = false;
			
			Text = ConfToolGlobals.AppTitle;

			// Register for notifications
			RenbedorConnections.IntradaUpdatedEvent += new RenbedorConnections.IntradaUpdatedHandler(RenbedorConnections_IntradaUpdatedEvent);
			LicenseCheck.CLKChangedEvent += new LicenseCheck.ConnectionLicenseKeyChanged(LicenseCheck_CLKChangedEvent);

			_serviceUpdateThread = new System.Threading.Thread(new ThreadStart(UpdateServiceStatusThread));
			_serviceUpdateThread.Priority = ThreadPriority.BelowNormal;
			// Started once the window exists: before that InvokeRequired is false, and the poll
			// thread would change the status bar itself while the UI thread creates the form.
			HandleCreated += delegate { if (_serviceUpdateThread.ThreadState == System.Threading.ThreadState.Unstarted) _serviceUpdateThread.Start(); };
		}

		private static MainForm _instance = null;

		/// <summary>
		/// Creates and initializes the form on the first call and returns the same instance
		/// afterward. InitializedEvent is raised without a null check, so at least one handler must
		/// be subscribed before the first call.
		/// </summary>
		public static MainForm GetInstance()
		{
			if (_instance == null)
			{
				_instance = new MainForm();
				_instance.Initilize();
				InitializedEvent();
			}
			return _instance;
		}

		public delegate void InitializedHandler();
		public static event InitializedHandler InitializedEvent;

		public void SetAppStatus(string appStatus)
		{
			// Refresh repaints at once, so the text appears during long work on the UI thread,
			// such as RefreshConnections, while the message loop is not running.
			_appStatus.Text = appStatus;
			Refresh();
		}

		public void ResetAppStatus()
		{
			SetAppStatus(Configuration.Properties.Resources.AppStatusReady);
		}

		/// <summary>
		/// When reconnect is true, the servers connect one after another through InvokeAndWait. The
		/// worst-case wait is the server count times InvokeAndWaitInterval seconds: 3 servers with
		/// the default 10 can block for 30 seconds. After that, every server, connection and
		/// license node reloads its panel.
		/// </summary>
		public void RefreshConnections(bool reconnect)
		{
			Cursor.Current = Cursors.WaitCursor;
			SetAppStatus(Configuration.Properties.Resources.AppStatusServersConnect);
			if (reconnect)
			{
				foreach (DataStorage.ServerInfo si in _dataStore.Servers)
					InvokeAndWait(new ServerReconnectDelegate(si.ConnectAndUpdate), new ServerTimeoutDelegate(si.ResetConnection), InvokeAndWaitInterval);
			}
			SetAppStatus(Configuration.Properties.Resources.AppStatusConnectionRefresh);
			// Refresh Server view with cameras
			foreach (AppControls.ConfTreeNode node in _serverGroupNode.Nodes)
			{
				node.Contents.RefreshData();
			}
			foreach (AppControls.ConfTreeNode node in _connectionGroupNode.Nodes)
			{
				// The selected connection's panel is the one shown in the right pane. It gets
				// UpdateUserData, the same call AfterSelect makes when it shows a panel, instead
				// of RefreshData.
				if (node == _setupViewer.SelectedNode as AppControls.ConfTreeNode)
				{
					// Update enabled status for selected node
					node.Contents.UpdateUserData();
				}
				else
					node.Contents.RefreshData();
			}
            // The license code is read again so that the license nodes refreshed below see the
            // current value.
            _dataStore.SoftwareLicenseCode = InstallationType.GetSoftwareLicenseCode();
			foreach (AppControls.ConfTreeNode node in _licenseGroupNode.Nodes)
			{
				node.Contents.RefreshData();
			}
			ResetAppStatus();
			Cursor.Current = Cursors.Default;
		}

		public void InilializeSetupViewer()
		{
			// The order of the AddItem calls sets the order of the four top-level groups in the
			// tree.
			_serverGroupNode   = (AppControls.ServerGroupTreeNode)TreeView.AddItem(new AppControls.ServerGroupTreeNode());
			_connectionGroupNode = (AppControls.ConnectionGroupTreeNode)TreeView.AddItem(new AppControls.ConnectionGroupTreeNode());
			_listGroupNode = (AppControls.ListGroupTreeNode)TreeView.AddItem(new AppControls.ListGroupTreeNode());
            _licenseGroupNode = (AppControls.LicenseGroupTreeNode)TreeView.AddItem(new AppControls.LicenseGroupTreeNode());
		}


		/// <summary>
		/// Read the xml file containing the known servers
		/// </summary>
		public void ReadXMLFile()
		{
			XmlDocument xmlReader = new XmlDocument();
            string xmlPath = Path.Combine(ConfToolGlobals.ConfigurationPath, ConfToolGlobals.ConfigurationFile);
            _dataStore.SoftwareLicenseCode = InstallationType.GetSoftwareLicenseCode();
			// If the file does not exist, nothing is loaded and only the license-key fallback at
			// the end runs.
			if (File.Exists(xmlPath))
			{

				XmlTextReader textReader  = new XmlTextReader(xmlPath);
				// With no resolver set, external DTDs and entities named in the file are not
				// fetched while it loads.
				textReader.XmlResolver = null;
				try
				{
					textReader.Read();
					// Load the Xml file into the XmlDoc object
					xmlReader.Load(textReader);
					//
					// Parse Global Anaylytics guid
					//
					XmlNodeList analyticsNode = xmlReader.SelectNodes("AnalyticsSettings");
					// Only the first AnalyticsSettings element is looked at, because both branches
					// break after one pass. If analytics_server_guid is missing, the stored guid
					// is left as it was.
					foreach (XmlNode node in analyticsNode)
					{
						if (node["analytics_server_guid"] == null)
							break;
                        _dataStore.Analyticserverguid = node["analytics_server_guid"].InnerText;
						break;
					}
					// Parse Servers
					XmlNodeList serverNodes = xmlReader.SelectNodes("AnalyticsSettings/Servers/Server");
					// Servers are parsed before connections because ParseConnection finds a
					// connection's server by URL among the servers already added.
					foreach (XmlNode node in serverNodes)
						ParseServer(node);
					{	// Parse Connection License Key
						XmlNode connectionNode = xmlReader.SelectSingleNode("AnalyticsSettings/Connections");
						// If connection_license_key is missing, the key becomes empty, and the
						// fallback after the try then fills it from InstallationType.
						if (connectionNode["connection_license_key"] != null)
                            _dataStore.ConnectionLicenseKey = connectionNode["connection_license_key"].InnerText;
						else
                            _dataStore.ConnectionLicenseKey = "";
					}
					// Parse Active Connections
					analyticsNode = xmlReader.SelectNodes("AnalyticsSettings/Connections/Connection");
					// Active and disabled connections share one parser. The flag tells
					// AddConnection which group a connection comes from.
					ParseConnectionList(analyticsNode, true);
					// Parse Inactive connections
					analyticsNode = xmlReader.SelectNodes("AnalyticsSettings/DisabledConnections/Connection");
					ParseConnectionList(analyticsNode, false);
					// Parse Lists
					analyticsNode = xmlReader.SelectNodes("AnalyticsSettings/RuleLists/RuleList");
					foreach (XmlNode node in analyticsNode)
					{
						string listName        = "";
						string objectName      = "";
						string objectNameType  = "";
						string description     = "";
						string priority        = "";
						string timeStamp       = "";
						string timeStampType   = "";
						ArrayList ruleObjects  = new ArrayList();

						XmlElement xmlNode = (XmlElement)node;
						listName = xmlNode.GetAttribute("name");
						
						if (node["description"] != null)
							description = node["description"].InnerText;
						if (node["priority"] != null)
							priority = node["priority"].InnerText;
						XmlNodeList ruleNodes = xmlNode.SelectNodes("rule");
						foreach (XmlNode ruleNode in ruleNodes)
						{
							// These fields are reset for each rule, so a rule without object_name
							// or now_time_stamp gets empty values instead of the previous rule's
							// values.
							objectName = "";
							objectNameType = "";
							timeStamp = "";
							timeStampType = "";

							if (ruleNode["object_name"] != null)
							{
								objectName	  = ruleNode["object_name"].InnerText;
								objectNameType = ruleNode["object_name"].GetAttribute("type");
							}
							
							if (ruleNode["now_time_stamp"] != null)
							{
								timeStamp		= ruleNode["now_time_stamp"].InnerText;
								timeStampType   = ruleNode["now_time_stamp"].GetAttribute("type");
							}
							DataStorage.RuleInfo ruleInfo = new DataStorage.RuleInfo(objectName, objectNameType, timeStamp, timeStampType);
							ruleObjects.Add(ruleInfo);
						}
						DataStorage.ListInfo listInfo = _dataStore.AddList(listName, description, priority, ruleObjects);
						// If AddList returns null, the list gets no tree node. The same null check
						// follows AddServer and AddConnection.
						if (listInfo != null)
						{
							_listGroupNode.AddList(listInfo);
							_listGroupNode.Expand();
						}
					}
					textReader.Close();
				}
				catch (Exception ex)
				{
					// Any exception is shown as its message and the reader is closed. Whatever was
					// parsed before the failure stays in the store and the tree, so a faulty file
					// can load only in part.
					MessageBox.Show(ex.Message);
					textReader.Close();
				}
			}
			// The stored license key takes priority. The installation's key is used only when the
			// file gave none or could not be read.
			if (string.IsNullOrEmpty(_dataStore.ConnectionLicenseKey))
                _dataStore.ConnectionLicenseKey = InstallationType.GetConnectionLicenseKey();
		}

		/// <summary>
		/// Parse Server setting from xml file
		/// </summary>
		/// <param name="node">XmlNode containg server settings</param>
		private void ParseServer(XmlNode node)
		{
			// A missing image_server_url gives the default server address. A missing user id or
			// password gives empty strings.
			string url = ConfToolGlobals.DefaultServerAdress;
			string userId = "";
			string encryptedPassword	 = "";
			string password   = "";
			VideoOS.Sdk.SystemInformation.AuthenticationType authType = VideoOS.Sdk.SystemInformation.AuthenticationType.Basic;
			string authTypeInfo = "";
			
			if (node["image_server_url"] != null) 
				url = node["image_server_url"].InnerText;

			if (node["image_server_userid"] != null) 
				userId = node["image_server_userid"].InnerText;

			if (node["image_server_password"] != null) 
			{
				encryptedPassword  = node["image_server_password"].InnerText;
				Crypto crypto = new Crypto();
				// The stored password is encrypted and is decrypted with the program-wide key
				// before DataStorage receives it.
				password = crypto.Decrypt(encryptedPassword, ConfToolGlobals.EncryptionKey);
			}
			if (node["image_server_authentication"] != null) 
			{   
				authTypeInfo = node["image_server_authentication"].InnerText;
				// Text other than the three known names, including a different letter case, leaves
				// the authentication type at Basic.
				switch (authTypeInfo)
				{
					case "Basic":
						authType = VideoOS.Sdk.SystemInformation.AuthenticationType.Basic;
						break;
					case "Windows":
						authType = VideoOS.Sdk.SystemInformation.AuthenticationType.Windows;
						break;
					case "WindowsDefault":
						authType = VideoOS.Sdk.SystemInformation.AuthenticationType.WindowsDefault;
						break;
				}
			}
			DataStorage.ServerInfo si = _dataStore.AddServer(url, userId, password, authType);
			if (si != null)
			{
				_serverGroupNode.AddServer(si);
				_serverGroupNode.Expand();
			}
		}

		/// <summary>
		/// Parse ONE connection
		/// </summary>
		/// <param name="node"></param>
		/// <param name="active"></param>
		public void ParseConnection(XmlNode node, bool active)
		{
			string connectionName		 = "";
			// These three fields start as null, not empty, so a missing element means no server,
			// camera or transact source object is created below. The other fields default to empty
			// strings.
			string imageServerUrl			 = null;
			string cameraName			 = "";
			string cameraGuid			 = null;
			string transactName			 = "";
			string transactSource			 = null;
			string transactPort			 = "";
			string threshold			 = "";
			string cameraLocation		 = "";
			ArrayList associatedLists	 = new ArrayList();
			bool include_alert_image = false;
			XmlElement xmlNode = (XmlElement)node as XmlElement;

			connectionName = xmlNode.GetAttribute("name");
			
			if (node["image_server_url"] != null) 
				imageServerUrl = node["image_server_url"].InnerText;
			if (node["camera_name"] != null) 
				cameraName = node["camera_name"].InnerText;
			if (node["camera_guid"] != null) 
				cameraGuid = node["camera_guid"].InnerText;
			if (node["transact_name"] != null) 
				transactName = node["transact_name"].InnerText;
			if (node["transact_source"] != null) 
				transactSource = node["transact_source"].InnerText;
			if (node["transact_port"] != null) 
				transactPort = node["transact_port"].InnerText;
			if (node["threshold"] != null) 
				threshold = node["threshold"].InnerText;
			if (node["camera_location"] != null) 
				cameraLocation = node["camera_location"].InnerText;
			if (node["include_alert_image"] != null)
				include_alert_image = node["include_alert_image"].InnerText.Equals("true");
			XmlNodeList listNodes = xmlNode.SelectNodes("associated_lists/list");
			foreach (XmlNode listNode in listNodes)
			{
				XmlElement xmlListNode = (XmlElement)listNode as XmlElement;
				string listName	 = xmlListNode.GetAttribute("name");
				associatedLists.Add(listName);
			}
            // The server is looked up in the shared DataStorage instance among the servers
            // ParseServer already added.
            DataStorage.ServerInfo server     = imageServerUrl == null ? null : DataStorage.GetInstance().FindServer(imageServerUrl);          // Admin DataStore
            DataStorage.CameraInfo camera     = cameraGuid == null ? null : new DataStorage.CameraInfo(cameraName, cameraGuid);
            DataStorage.TransactSourceInfo ti = transactSource == null ? null : new DataStorage.TransactSourceInfo(transactName, transactSource, transactPort);
			DataStorage.ConnectionInfo ci     = _dataStore.AddConnection(connectionName, active, cameraLocation, threshold, include_alert_image, associatedLists, camera, server, ti);
			if (ci != null)
			{
				_connectionGroupNode.AddConnection(ci);
				_connectionGroupNode.Expand();
			}
		}

		/// <summary>
		/// Parses a list of Connection setting from xml file
		/// </summary>
		/// <param name="connectionList">XmlNodeList conaining a list of connection settings</param>
		/// <param name="active">True if the list is a list of active connections</param>
		public void ParseConnectionList(XmlNodeList connectionList, bool active)
		{
			foreach (XmlNode node in connectionList)
				ParseConnection(node, active);
		}

		/// <summary>
		/// Save changes to configuration file and restart server if needed
		/// </summary>
		/// <returns>True if successful</returns>
		public bool SaveAndRestart()
		{
			// If changes exist: Yes saves, No goes on without saving, and Cancel returns false,
			// which FormClosing turns into keeping the window open. Then, if a restart is pending:
			// Yes restarts a running service or starts one that is not running, No leaves it as it
			// is, and Cancel again returns false.
			DialogResult result;
			if (_dataStore.Updated)
			{
				result = MessageBox.Show(Configuration.Properties.Resources.SaveChangesDlgMsg, Configuration.Properties.Resources.SaveChangesDlgCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.Yes)
					SaveConfigurationFile();
				else
					if (result == DialogResult.Cancel)
						return false;
			}
			if (ServerNeedsRestart)
			{
				// The status is read before the dialog opens, so it describes the service as it
				// was before the user answered.
				ServiceStatus status = ServiceControl.GetServiceStatus(ConfToolGlobals.ServiceName, 5);
				result = MessageBox.Show(Configuration.Properties.Resources.RestartServiceDlgMsg, Configuration.Properties.Resources.RestartServiceDlgCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.Yes)
				{
					if (status == ServiceStatus.Running)
						RestartServer();
					else
						StartServer();
				}
				else
					if (result == DialogResult.Cancel)
						return false;
			}
			return true;
		}

		/// <summary>
		/// Save configuration file with any running app
		/// </summary>
		public void SaveConfigurationFile()
		{
            _dataStore.SaveXMLFile();
            _dataStore.Updated = false;
            UpdatedSinceLaunch = true;
            // Every save sets this flag, so while the service runs, the next poll shows the
            // needs-restart text and icon.
            ServerNeedsRestart = true;

        }

		/// <summary>
		/// Update titlebar
		/// </summary>
		/// <param name="force">True if force update no matter if anything has changed</param>
		public void UpdateTitlebar(bool force)
		{
			if (_dataStore != null)
			{
				// The title is rebuilt only when Updated has changed since the last call, or when
				// force is true. With unsaved changes, the title gets "*" after AppTitle and both
				// Save commands are enabled. After a save, both are disabled.
				if (_dataUpdated != _dataStore.Updated || force)
				{
					Text = ConfToolGlobals.AppTitle + (_dataStore.Updated?"*":"") + InstallationType.GetTitleText();
					DataUpdated = _dataStore.Updated;
					saveToolStripMenuItem.Enabled = _dataUpdated;
					saveToolStripButton.Enabled   = _dataUpdated;
				}
			}
			return;
		}

		/// <summary>
		/// Update service  status icon and menues
		/// </summary>
		/// <param name="status"></param>
		public void UpdateServiceStatus(ServiceStatus status)
		{
			// The poll thread calls this method, so Invoke runs it again on the UI thread and
			// waits for it to finish. ObjectDisposedException is swallowed for the case where the
			// form has already been disposed.
			if (InvokeRequired)
			{
				try
				{
					Invoke(new UpdateServiceStatusCallback(UpdateServiceStatus), new object[] { status });
				}
				catch (ObjectDisposedException)
				{ }
			}
			else
			{
				switch (status)
				{
					case ServiceStatus.Running:
						SetServiceStatus(ServerNeedsRestart ? Configuration.Properties.Resources.ServerStatusNeedsRestart : Configuration.Properties.Resources.ServerStatusRunning);
						_serverStatus.Image = ServerNeedsRestart ? Configuration.Properties.Resources.Server_Needs_Restart_16_n_p : Configuration.Properties.Resources.Server_Running_16_n_p;
						break;

					case ServiceStatus.Stopped:
						SetServiceStatus(Configuration.Properties.Resources.ServerStatusStopped);
						_serverStatus.Image = Configuration.Properties.Resources.Server_Stopped_16_n_p;
						break;

					case ServiceStatus.Error:
						SetServiceStatus(Configuration.Properties.Resources.ServerStatusNotInstalled);
						_serverStatus.Image = Configuration.Properties.Resources.Server_Offline_16_n_p;
						break;

					// Should never see this...
					default:
						SetServiceStatus(Configuration.Properties.Resources.ServerStatusUnknown);
						_serverStatus.Image = Configuration.Properties.Resources.Server_Offline_16_n_p;
						break;
				}
				// Only Stopped enables Start, and only Running enables Stop and Restart. Error and
				// any other status disable all three, on both the menu and the tool strip.
				startServiceToolStripMenuItem.Enabled = (status == ServiceStatus.Stopped);
				stopServiceToolStripMenuItem.Enabled = (status == ServiceStatus.Running);
				restartServiceToolStripMenuItem.Enabled = (status == ServiceStatus.Running);

				startServerToolStripButton.Enabled = (status == ServiceStatus.Stopped);
				stopServerToolStripButton.Enabled = (status == ServiceStatus.Running);
				restartServerToolStripButton.Enabled = (status == ServiceStatus.Running);
			}
		}

		/// <returns>True if satified within the time limit</returns>
		private bool InvokeAndWait(ServerReconnectDelegate connectMethod, ServerTimeoutDelegate timeoutMethod, int timeout)
		{
			// Use worker thread to for Vault log in / up-time verification
			Thread thread = new Thread(connectMethod.Invoke); 
			thread.Start();
			bool satified = thread.Join(timeout * 1000);
			if (!satified)
			{
				thread.Abort();
				if (timeoutMethod != null)
					timeoutMethod();
			}
			return satified;
		}

		private void UpdateServiceStatusThread()
		{
			System.ServiceProcess.ServiceController svc = null;
			while (true)
			{
                try
                {
                    // A new controller is made each pass so the status is read fresh. If reading
                    // Status throws, for example because no service has that name, the generic
                    // catch reports Error.
                    svc = new ServiceController(ConfToolGlobals.ServiceName);
					if (svc != null)
					{
						ServiceControllerStatus status =  svc.Status;
						// Only Running and Stopped are reported. Pending states such as starting
						// or stopping send nothing, so the status bar keeps its previous text
						// until a final state is read.
						if (status == ServiceControllerStatus.Running)
							UpdateServiceStatus(ServiceStatus.Running);
						else if (status == ServiceControllerStatus.Stopped)
							UpdateServiceStatus(ServiceStatus.Stopped);
					}
                }
				// The Abort from MainForm_FormClosed is no service error: the window is going, so
				// the status bar is left alone and the abort ends the thread.
				catch (ThreadAbortException)
				{ }
                catch
                {
					UpdateServiceStatus(ServiceStatus.Error);
                }
				finally
				{
					// The controller is closed after every pass, so the loop does not keep a
					// service handle open.
					if (svc != null)
						svc.Close();
				}
				Thread.Sleep(500);
			}
		}
		private void StopServer()
		{
			ServiceControl.StopService(ConfToolGlobals.ServiceName);
		}

		private void StartServer()
		{
			// The flag is cleared before the service starts, so the next poll shows the plain
			// running status rather than needs-restart. StopServer leaves the flag as it is.
			ServerNeedsRestart = false;
			ServiceControl.StartService(ConfToolGlobals.ServiceName);
		}

		private void RestartServer()
		{
			ServerNeedsRestart = false;
			ServiceControl.RestartService(ConfToolGlobals.ServiceName);
		}

		/// <summary>
		/// Get a name that is not already in use, built from the prefix and a numeric suffix
		/// </summary>
		/// <param name="names">An ArrayList containing all existing names.</param>
		/// <param name="nodes">The TreeNodeCollection of the parent node to calculate path localized in error report.</param>
		/// <returns>New name.</returns>

		private string GetNewName(string prefix, ArrayList names, TreeNodeCollection nodes)
		{
			// The prefix is tried bare first, then with _1, _2 and so on. If names holds "X" and
			// "X_1", the loop tries "X", then "X_1", and returns "X_2". The match is exact and
			// case-sensitive.
			string newName = prefix;
			string suffix = "";
			int count = 1;
			while (true)
			{
				newName = prefix + suffix;
				if (!names.Contains(newName))
					break;
				suffix = "_" + count++;
			}
			return newName;
		}

		/// <summary>
		/// Return the active control on the Control 
		/// </summary>
		/// <returns>Active Control</returns>
		private Control GetActiveControl()
		{
			// The method walks down through nested container controls, such as user-control
			// panels, to the innermost focused control. For a panel whose TextBox has focus, it
			// returns the TextBox. It returns null when nothing has focus.
			Control ctrl = this.ActiveControl;
			while (ctrl != null && ctrl is ContainerControl)
				ctrl = ((ContainerControl)ctrl).ActiveControl;
			return ctrl;
		}

		private void SetServiceStatus(string status)
		{
			_serverStatus.Text = "Server: " + status;
		}

		#region Event Handlers

		/// <summary>
		/// Save User data for current Node before changing node
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _setupViewer_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// The panel being left gets PanelLeave before the selection moves away from it.
			if (_setupViewer.SelectedNode is AppControls.ConfTreeNode)
				(_setupViewer.SelectedNode as AppControls.ConfTreeNode).Contents.PanelLeave();
		}

		private void _setupViewer_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (e.Node is AppControls.ConfTreeNode)
			{
				AppControls.ConfTreeNode node = (AppControls.ConfTreeNode)e.Node;
				// The right pane is cleared first, so a node with no Contents leaves the pane
				// empty. Focus goes back to the tree, and EditDelete relies on the tree being the
				// active control.
				_splitContainer.Panel2.Controls.Clear();
				if (node.Contents != null)
				{
					node.Contents.UpdateUserData();
					_splitContainer.Panel2.Controls.Add(node.Contents);
					_setupViewer.Focus();
				}
			}
		}
		private void _setupViewer_MouseDown(object sender, MouseEventArgs e)
		{
			// A right click selects the node under the pointer, but only if Validate succeeds on
			// the focused control. Left clicks are left to the tree's own handling.
			TreeNode node = _setupViewer.GetNodeAt(e.X, e.Y);
			if (node != null)
				if (e.Button == System.Windows.Forms.MouseButtons.Right && this.Validate())
					_setupViewer.SelectedNode = node;
		}

		private void _saveRenbedor_Click(object sender, System.EventArgs e)
		{
			// Each connection node's text is copied from the display name of its
			// RenbedorConnections tag. Nodes with other tags are skipped.
			for (TreeNode node=_connectionGroupNode.FirstNode; node!=null; node=node.NextNode)
			{
				if (node.Tag is RenbedorConnections)
					node.Text = ((RenbedorConnections)node.Tag).ConnectionDisplayName;
			}
		}

		public void _validateLicense_Click(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region Events
		private void AnalyticsConf_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// SaveAndRestart runs only if no earlier handler has already cancelled the close. A
			// Cancel answer in either dialog keeps the form open.
			if (!e.Cancel)
				if (!SaveAndRestart())
					e.Cancel = true;
		}

		private void MainForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// The abort ends the endless poll loop.
			_serviceUpdateThread.Abort();
		}

		private void FileSave_Click(object sender, System.EventArgs e)
		{
			// If validation fails, nothing is saved. SaveCurrentNode copies the shown panel's
			// edits into the store before the file is written.
			if (!this.Validate())
				return;
			SaveCurrentNode();
			SaveConfigurationFile();
		}

		/// <summary>
		/// Save any changes which haven't been moved outside of the node
		/// </summary>
		private void SaveCurrentNode()
		{
			// The selected node must be a ConfTreeNode or null. The cast throws for any other
			// TreeNode.
			AppControls.ConfTreeNode node = (AppControls.ConfTreeNode)TreeView.SelectedNode;
			if (node != null)
				node.Contents.SaveData();

		}
		private void FileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void EditUndo_Click(object sender, System.EventArgs e)
		{
			// Undo applies only to a focused TextBox. Other controls ignore the command.
			Control ctrl = GetActiveControl();
			if (ctrl != null && ctrl is TextBox)
				((TextBox)ctrl).Undo();
		}

		private void EditRedo_Click(object sender, System.EventArgs e)
		{
			Control ctrl = GetActiveControl();
			if (ctrl != null && ctrl is TextBox)
				((TextBox)ctrl).Undo();
		}

		private void EditCut_Click(object sender, System.EventArgs e)
		{
			Control ctrl = GetActiveControl();
			// The message goes to the focused control's own handle through Win32SDK.SendMessage,
			// so that control does the cut with its own clipboard handling.
			if (ctrl != null)
				Win32SDK.SendMessage(ctrl.Handle, WM_CUT, IntPtr.Zero, IntPtr.Zero);
		}

		private void EditCopy_Click(object sender, System.EventArgs e)
		{
			Control ctrl = GetActiveControl();
			if (ctrl != null)
				Win32SDK.SendMessage(ctrl.Handle, WM_COPY, IntPtr.Zero, IntPtr.Zero);
		}

		private void EditPaste_Click(object sender, System.EventArgs e)
		{
			Control ctrl = GetActiveControl();
			if (ctrl != null)
				Win32SDK.SendMessage(ctrl.Handle, WM_PASTE, IntPtr.Zero, IntPtr.Zero);
		}

		public void EditDelete_Click(object sender, EventArgs e)
		{
			Control ctrl = GetActiveControl();
			// A node is removed only when the tree has focus, the node allows deletion, the user
			// confirms, and SafeToDelete agrees.
			if (ctrl is AppControls.ConfTreeView)
			{
				AppControls.ConfTreeNode node = (AppControls.ConfTreeNode)((AppControls.ConfTreeView)ctrl).SelectedNode;
				if (node.IsDeleteable)
				{
					if (MessageBox.Show(string.Format(Configuration.Properties.Resources.ConfirmDelete, node.Text), 
										Configuration.Properties.Resources.ConfirmDeleteCaption, 
										MessageBoxButtons.YesNo, 
										MessageBoxIcon.Question) == DialogResult.Yes)
						if (node.SafeToDelete())
						{
							// The right pane is emptied before Delete, so the removed node's panel
							// is no longer shown.
							_splitContainer.Panel2.Controls.Clear();
							node.Delete();
						}
				}
			}
			// The menu item's Delete shortcut takes the key press away from the focused control.
			// Resending it as WM_KEYDOWN lets a focused text box still delete characters.
			if (ctrl != null)
				Win32SDK.SendMessage(ctrl.Handle, WM_KEYDOWN, (int)Keys.Delete, 0);
		}

		private void EditSelectAll_Click(object sender, System.EventArgs e)
		{
			Control ctrl = GetActiveControl();
			if (ctrl != null) 
				if (ctrl is TextBox) 
					((TextBox)ctrl).SelectAll();
		}

		public void ConfigurationRefresh_Click(object sender, EventArgs e)
		{
			// The servers are reconnected and the title is redrawn even if the Updated flag has
			// not changed.
			RefreshConnections(true);
			UpdateTitlebar(true);
		}

        public void ConfigurationAddServer_Click(object sender, EventArgs e)
        {
            if (!this.Validate())
                return;
            ArrayList names = new ArrayList();
            // Existing hosts are collected so that the new server gets a unique address built from
            // the default address. It starts with empty credentials and Basic authentication.
            foreach (DataStorage.ServerInfo si in DataStorage.GetInstance().Servers)
                names.Add(si.Host);
            string name = GetNewName(ConfToolGlobals.DefaultServerAdress, names, _serverGroupNode.Nodes);
            DataStorage.ServerInfo nsi = DataStorage.GetInstance().AddServer(name, "", "", VideoOS.Sdk.SystemInformation.AuthenticationType.Basic);
            AppControls.ServerTreeNode node = _serverGroupNode.AddServer(nsi);
            node.EnsureVisible();
            // Selecting the new node raises AfterSelect, which shows its panel, and then focus
            // moves into that panel.
            TreeView.SelectedNode = node;
            node.Contents.Focus();
        }


        public void ConfigurationAddConnection_Click(object sender, EventArgs e)
        {
            if (!this.Validate())
                return;

            // The new connection is created active, so adding one is refused once the active count
            // reaches the limit. With AllowedConnections at 4 and 4 active connections, 4 > 3
            // shows the warning.
            if (DataStorage.GetInstance().GetActiveConnectionCount() > DataStorage.GetInstance().AllowedConnections - 1)
            {
                MessageBox.Show(Configuration.Properties.Resources.NumberOfConnections, Configuration.Properties.Resources.NumberOfConnectionsCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ArrayList names = new ArrayList();
            foreach (DataStorage.ConnectionInfo ci in DataStorage.GetInstance().Connections)
                names.Add(ci.Name);
            string name = GetNewName(Configuration.Properties.Resources.UntitledConnection, names, _connectionGroupNode.Nodes);
            DataStorage.ConnectionInfo nci = DataStorage.GetInstance().AddConnection(name, true, "", ConfToolGlobals.DefaultThreshold, false, new ArrayList(), null, null, null);
            AppControls.ConnectionTreeNode node = _connectionGroupNode.AddConnection(nci);
            node.EnsureVisible();
            TreeView.SelectedNode = node;
            node.Contents.Focus();
        }


		public void ConfigurationAddList_Click(object sender, EventArgs e)
		{
			if (!this.Validate())
				return;

			ArrayList names = new ArrayList();
			foreach (DataStorage.ListInfo ri in DataStorage.GetInstance().Lists)
				names.Add(ri.Name);
			string name = GetNewName(Configuration.Properties.Resources.UntitledList, names, _listGroupNode.Nodes);
			// A new list starts with priority "1", no description and no rules.
			DataStorage.ListInfo nri = DataStorage.GetInstance().AddList(name, "", "1", new ArrayList());
			AppControls.ListTreeNode node = _listGroupNode.AddList(nri);
			node.EnsureVisible();
			TreeView.SelectedNode = node;
			node.Contents.Focus();
		}

		private void ToolsStartService_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			ServiceStatus status = ServiceControl.GetServiceStatus(ConfToolGlobals.ServiceName, 5);
			if (status != ServiceStatus.Running)
			{
				// A temporary in-between icon and text are shown, and the strip is repainted
				// before the service call blocks. The next poll replaces them with the real
				// status.
				_serverStatus.Image = Configuration.Properties.Resources.Server_Indeterminate_16_n_p;
				SetServiceStatus(Configuration.Properties.Resources.ServerStatusStarting);
				_statusStrip.Refresh();
				StartServer();
			}
            Cursor.Current = Cursors.Default;
        }

		private void ToolsStopService_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			ServiceStatus status = ServiceControl.GetServiceStatus(ConfToolGlobals.ServiceName, 5);
			if (status == ServiceStatus.Running)
			{
				_serverStatus.Image = Configuration.Properties.Resources.Server_Indeterminate_16_n_p;
				SetServiceStatus(Configuration.Properties.Resources.ServerStatusStopping);
				_statusStrip.Refresh();
				StopServer();
			}
            Cursor.Current = Cursors.Default;
        }

		private void ToolsRestartService_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			ServiceStatus status = ServiceControl.GetServiceStatus(ConfToolGlobals.ServiceName, 5);
			_serverStatus.Image = Configuration.Properties.Resources.Server_Indeterminate_16_n_p;
			SetServiceStatus(Configuration.Properties.Resources.ServerStatusRestarting);

			// A running service is restarted. Any other status leads to a plain start. Both paths
			// clear ServerNeedsRestart.
			if (status == ServiceStatus.Running)
			{
				_serverStatus.Image = Configuration.Properties.Resources.Server_Indeterminate_16_n_p;

				SetServiceStatus(Configuration.Properties.Resources.ServerStatusRestarting);
				_statusStrip.Refresh();
				RestartServer();
			}
			else
			{
				StartServer();
			}
            Cursor.Current = Cursors.Default;
        }

		public void ToolsTestConnectionSettings_Click(object sender, EventArgs e)
		{
			AppControls.ConfTreeNode node = (AppControls.ConfTreeNode)TreeView.SelectedNode;
			if (!this.Validate())
				return;
			// Pending changes are written to the file before the test dialog opens.
			if (_dataStore.Updated)
				SaveConfigurationFile();

			if (node is AppControls.ConnectionTreeNode)
			{
				RenbedorConnections renbedorConnection = (RenbedorConnections)node.Contents;
				if (renbedorConnection != null)
				{
					TestConnectionDialog testDlg = new TestConnectionDialog(renbedorConnection.ConnectionInfo);
					testDlg.ShowDialog();
					return;
				}
			}
			// This warning appears when the selected node is not a connection node, or when its
			// panel is null.
			MessageBox.Show(Configuration.Properties.Resources.NoConnectionSelected,"Test", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private void HelpSearch_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, ConfToolGlobals.HelpFile, HelpNavigator.Find, "");
		}

		private void HelpContents_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, ConfToolGlobals.HelpFile);
		}

		private void HelpAbout_Click(object sender, EventArgs e)
		{
			DialogAbout aboutBox = new DialogAbout();
			aboutBox.ShowDialog(this);
		}

		private void RenbedorConnections_IntradaUpdatedEvent()
		{
			// A restart is marked as needed only while the service is running. While it is
			// stopped, the flag stays as it was.
			if (ServiceControl.GetServiceStatus(ConfToolGlobals.ServiceName, 5) == ServiceStatus.Running)
				ServerNeedsRestart = true;
		}

        private void LicenseCheck_CLKChangedEvent()
        {
            _connectionGroupNode.CLKChanged();
        }

		#endregion

		private void eventMapToolStripButton_Click(object sender, EventArgs e)
		{
			try
			{
				try
				{
					// First try: EventMappingTool.exe in the folder of this assembly, with the
					// plugin file name as its argument. With UseShellExecute false, a missing file
					// raises Win32Exception and the second layout is tried.
					var currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					var filePath = Path.Combine(currentPath, "EventMappingTool.exe");
					var procStart = new ProcessStartInfo(filePath, "RenbedorLPRPlugin.dll");
					procStart.UseShellExecute = false;
					procStart.WorkingDirectory = currentPath;
					Process.Start(procStart);
				}
				catch (Win32Exception)
				{
					string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					// Second try: the tool is looked for two folders up, with the plugin given by
					// its relative path under that folder. Any failure here, or any other
					// exception above, is shown in a message box.
					currentPath = Path.Combine(currentPath, @"..\..\");

					var safeFilePath = Path.Combine(currentPath, "EventMappingTool.exe");
					var safeProcStart = new ProcessStartInfo(safeFilePath, @"""plugin\RenbedorLPR\RenbedorLPRPlugin.dll""");
					safeProcStart.UseShellExecute = false;
					safeProcStart.WorkingDirectory = currentPath;
					Process.Start(safeProcStart);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void driverLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string driverLogPath = ConfToolGlobals.ConfigurationPath; 
			driverLogPath = Path.Combine(driverLogPath, "Logs");		
			string[] logFiles = null;
			// The RenbedorLPR*.log files in the Logs folder under the configuration path are
			// sorted with CompareFileByDate, and the first one is opened in Notepad. If there is
			// no folder or no matching file, nothing happens.
			if (Directory.Exists(driverLogPath))
				logFiles = Directory.GetFiles(driverLogPath, "RenbedorLPR*.log");
			if (logFiles != null && logFiles.Length > 0)
			{
				IComparer compare = new CompareFileByDate(); 
				Array.Sort(logFiles, compare);
				string logfile = logFiles[0];
				ProcessStartInfo pInfo = new ProcessStartInfo("notepad.exe", logfile);
				pInfo.UseShellExecute = false;

				pInfo.WorkingDirectory = driverLogPath;

				Process.Start(pInfo);
			}
		}

		private void serverLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string serverLogPath = ConfToolGlobals.ServerConfigurationPath;
			serverLogPath = Path.Combine(serverLogPath, "Logs");
			string[] logFiles = null;
			if (Directory.Exists(serverLogPath))
				logFiles = Directory.GetFiles(serverLogPath, "AnalyticsServer*.log");
			// If the server's Logs folder has no AnalyticsServer*.log files, a Logs folder three
			// levels higher is searched. Whichever folder was searched last becomes the working
			// directory for Notepad.
			if (logFiles == null || logFiles.Length == 0)
			{
				serverLogPath = Path.Combine(serverLogPath, @"../../../Logs");
				if (Directory.Exists(serverLogPath))
					logFiles = Directory.GetFiles(serverLogPath, "AnalyticsServer*.log");
			}
			if (logFiles != null && logFiles.Length > 0)
			{
				IComparer compare = new CompareFileByDate(); 
				Array.Sort(logFiles, compare);
				string logfile = logFiles[0];
				ProcessStartInfo pInfo = new ProcessStartInfo("notepad.exe", logfile);
				pInfo.UseShellExecute = false;
				pInfo.WorkingDirectory = serverLogPath;
				Process.Start(pInfo);
			}
		}
	}

}
