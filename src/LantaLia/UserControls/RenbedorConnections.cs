using System;
using System.IO;
using System.Configuration;

using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading;

using VideoOS.Sdk.UI;
using VideoOS.Sdk.SystemInformation;

using LantaLia.Configuration;
using LantaLia.Configuration.UserControls;
using LantaLia.Configuration.Properties;

#pragma warning disable 1591, 3003, 3002

namespace LantaLia.UserControls
{
    public class RenbedorConnections : ConfPanel
    {
        private string _ConnectionNameOrig = null;
        private string _connectiondisplayname = null;
        private string _displaytext = null;
        private DataStorage.ConnectionInfo _connectionInfo = null;
        static private Thread _thread;
        private bool _isInitializingData;
        /// <summary>
        /// This is the shared storage instance, the same one returned by DataStorage.GetInstance
        /// elsewhere.
        /// </summary>
        private DataStorage _dataStore = DataStorage.GetInstance();

        public delegate void IntradaUpdatedHandler();
        static public event IntradaUpdatedHandler IntradaUpdatedEvent;

        private static String _name = "";

        public string ConnectionDisplayName
        { 
            get { return _connectiondisplayname;  }
            set { _connectiondisplayname = value; }
        }

        public string Displaytext
        {
            get { return _displaytext; }
            set { _displaytext = value; }
        }
        public DataStorage.ConnectionInfo ConnectionInfo
        {
            get { return _connectionInfo; }
            set { _connectionInfo = value; }
        }

        public bool ConnectionEnabled
        {
            // A connection with no ConnectionInfo counts as inactive.
            get { return (_connectionInfo != null) && _connectionInfo.Active; }
        }

        #region Private methods

        public RenbedorConnections()
        {
            InitializeComponent();
            ConnectionDisplayName = "";
            _associatedLists.ImageList = _imageList;
        }

        public override void SetConfigurationData(object data)
        {
            // A null value leaves the controls showing the previous connection. RefreshData itself
            // needs a non-null _connectionInfo.
            _isInitializingData = true;

            _connectionInfo = (DataStorage.ConnectionInfo) data;

            if (_connectionInfo != null)
            {
                RefreshData();
            }

            _isInitializingData = false;
        }

        public override void RefreshData()
        {
            // The flag stops the dropdown and checkbox event handlers from acting on the changes
            // made while the controls are filled. It is cleared again at the end.
            _isInitializingData = true;

            _connectionName.Text = _connectionInfo.Name;
            _active.Checked = _connectionInfo.Active;
            // The server is filled first because the camera and transact source lists are built
            // from _connectionInfo.ServerInfo.
            UpdateServerDropdown();
            UpdateCameraDropdown();
            UpdateTransactSourceDropdown();            
            UpdateListViewer();
            UpdateDisplayName();
            _cameraLocation.Text = _connectionInfo.Location;
            _threshold.Text = _connectionInfo.Threshold;
            _includeAlertImageBox.Checked = _connectionInfo.IncludeAlertImage;

            // Spaces become underscores, matching the file name that Refresh writes.
            String filename = String.Format("{0}.jpg", _connectionName.Text.Replace(' ','_'));
            String conf_path = ConfToolGlobals.ConfigurationPath;

            ViewImage(Path.Combine(conf_path, filename));

            FireUpdateDataEvent();

            _isInitializingData = false; 
        }

        public override void UpdateUserData()
        {
            RefreshData();
            UpdateImageViewer();
        }

        public override void PanelLeave()
        {
            SaveData();
            _imageViewer.Disconnect();
        }

        public override void SaveData()
        {
            // Nothing to do here right now
        }

        public override bool ValidateInput()
        {
            return ValidateName() && ValidateThreshold();
        }

        public void SetActiveState(bool active)
        {
            _connectionInfo.Active = active;
            _active.Checked = active;
            UpdateDisplayName();
            FireUpdateDataEvent();
        }

        private bool NameAlreadyUsed(string name)
        {
            DataStorage dataStorage = DataStorage.GetInstance();
            // The name being checked is already stored in this connection's ConnectionInfo by
            // Name_TextChanged. One match is therefore this connection itself, and only a count
            // above 1 is a duplicate.
            return dataStorage.GetConnectionCount(name) > 1;
        }

        private bool ValidateName()
        {
            string name = _connectionName.Text;
            // The same string is put into the warning message, so the user sees which characters
            // are refused. It includes the space character.
            string illegalChars = @"! [\:?""<>]*";

            if (String.IsNullOrEmpty(name) || name.IndexOfAny(illegalChars.ToCharArray()) != -1)
            {
                MessageBox.Show(String.Format(Resources.InvalidConnectionName, illegalChars),
                    Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (NameAlreadyUsed(name))
            {
                MessageBox.Show(String.Format(Resources.ConnectionAlreadyExists, name),
                    Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            try
            {
                String conf_path = ConfToolGlobals.ConfigurationPath;
                // The jpg and txt files are named after the connection, so a rename moves them as
                // well. _ConnectionNameOrig is the name from the last successful check. It is null
                // until the first check, which gives a name of ".jpg" that normally does not
                // exist, so nothing is moved. The names here keep their spaces, while Refresh and
                // the configuration button replace spaces with underscores. A name with spaces
                // therefore fails the File.Exists test.
                String origfile = Path.Combine(conf_path, _ConnectionNameOrig + ".jpg");
                String newfile = Path.Combine(conf_path, _connectionInfo.Name + ".jpg");

                if (origfile.Equals(newfile)) return true;

                if (File.Exists(origfile))
                {
                    if (File.Exists(newfile))
                    {
                        var newmessage = String.Format(Resources.FileAlreadyExists, _connectionInfo.Name + ".jpg");

                        var dialogResult = MessageBox.Show(newmessage,
                                        Resources.FileAlreadyExistsCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        // Yes overwrites the existing file. No keeps both files and accepts the
                        // name without moving anything or updating _ConnectionNameOrig. Cancel
                        // rejects the name so focus stays in the field.
                        if (dialogResult == DialogResult.Yes)
                        {
                            File.Delete(newfile);
                        }
                        else if (dialogResult == DialogResult.No)
                            return true;
                        else
                            return false;
                    }

                    File.Move(origfile, newfile);
                }

                String origtext = Path.Combine(conf_path, _ConnectionNameOrig + ".txt");
                String newtxt = Path.Combine(conf_path, _connectionInfo.Name + ".txt");

                if (File.Exists(origtext))
                {
                    // Unlike the jpg, an existing target txt is replaced without asking.
                    if (File.Exists(newtxt))
                    {
                        File.Delete(newtxt);
                    }

                    File.Move(origtext, newtxt);
                }
            }

            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            _ConnectionNameOrig = _connectionInfo.Name;

            return true;
        }

        private bool ValidateThreshold()
        {
            int threshold = 0;

            string message = "";

            // An empty threshold is accepted. Otherwise only whole numbers from 0 to 1000 pass.
            // For example, "1000" is valid, while "1001", "-1" and "0.5" are rejected.
            if (!String.IsNullOrEmpty(_threshold.Text))
            {
                try
                {
                    threshold = int.Parse(_threshold.Text);
                    if ((threshold < 0) || (threshold > 1000))
                        message = Resources.InvalidThreshold;
                }
                catch (Exception)
                {
                    message = Resources.InvalidThreshold;
                }
            }

            if (!String.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _threshold.Focus();
                return false;
            }

            return true;
        }

        protected void LaunchRenbedorEditor()
        {
            String directory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String editor_path = Path.Combine(directory, ConfToolGlobals.IntradaSettingsEditor);

            // _name is static and is set by _specificConf_Click before the thread starts. The
            // editor therefore opens the settings of the connection whose button was pressed last,
            // not of this instance. Spaces in that name are already replaced by underscores.
            String configFilename = Path.Combine(ConfToolGlobals.ConfigurationPath, _name);

            String argstr = String.Format("-a -s \"{0}.txt\"", configFilename);

            ProcessStartInfo startInfo = new ProcessStartInfo(editor_path, argstr);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = directory;
            Process process = Process.Start(startInfo);
            process.WaitForExit();
            IntradaUpdatedEvent();
            // This runs on _thread itself, so Abort raises ThreadAbortException on the current
            // thread and nothing after this line runs. IntradaUpdatedEvent is raised from this
            // worker thread, not the UI thread, and it throws if no handler is attached.
            _thread.Abort();
        }

        private void UpdateDisplayName()
        {
            if (_connectionInfo.CameraInfo != null)
            {
                _connectiondisplayname = _connectionInfo.Name + " - " + _connectionInfo.CameraInfo.Name;
            }
            else
            {
                _connectiondisplayname = _connectionInfo.Name + " - " + Resources.NoCameraSelected;
            }
        }
        
        private void UpdateTransactSourceDropdown()
        {
            _transactPort.Items.Clear();
            _transactPort.Items.Add(Resources.NoTransactSourceSelected);

            int selectedIndex = 0;
            
            if (_connectionInfo.ServerInfo != null)
            {
                foreach (DataStorage.TransactSourceInfo transactSourceInfo in _connectionInfo.ServerInfo.TransactSources)
                {
                    int index = _transactPort.Items.Add(transactSourceInfo);
                    if ((_connectionInfo.TransactSource != null) && (transactSourceInfo.Id == _connectionInfo.TransactSource.Id))
                    {
                        selectedIndex = index;
                    }
                }
                // When the server is offline, its source list may not contain the stored source.
                // The stored source is then added so the saved choice still shows and is not reset
                // to none below.
                if ((selectedIndex == 0) && (_connectionInfo.TransactSource != null) && !_connectionInfo.ServerInfo.IsConnected)
                {
                    selectedIndex = _transactPort.Items.Add(_connectionInfo.TransactSource);
                }
            }

            _transactPort.SelectedIndex = selectedIndex;

            DataStorage.TransactSourceInfo selected = _transactPort.SelectedItem as DataStorage.TransactSourceInfo;
            // The stored value is changed only when the dropdown selection differs from it. This
            // covers a stored source that is no longer offered, which then becomes null.
            if (_connectionInfo.TransactSource != null && !_connectionInfo.TransactSource.Equals(selected)
                || _connectionInfo.TransactSource == null && selected != null)
            {
                _connectionInfo.TransactSource = selected;
            }
        }

        private void UpdateCameraDropdown()
        {
            _cameraSelect.Items.Clear();
            _cameraSelect.Items.Add(Resources.NoCameraSelected);

            int selectedIndex = 0;

            if (_connectionInfo.ServerInfo != null)
            {
                if (_connectionInfo.ServerInfo.IsConnected)
                {
                    foreach (DataStorage.CameraInfo cameraInfo in _connectionInfo.ServerInfo.CameraInfos)
                    {
                        int index = _cameraSelect.Items.Add(cameraInfo);
                        if ((_connectionInfo.CameraInfo != null) && (cameraInfo.Id == _connectionInfo.CameraInfo.Id))
                        {
                            selectedIndex = index;
                        }
                    }
                }
                // Cameras are listed only while the server is connected. When offline, the stored
                // camera is added as the only entry so the saved choice is kept.
                if ((selectedIndex == 0) && (_connectionInfo.CameraInfo != null) && !_connectionInfo.ServerInfo.IsConnected)
                {
                    selectedIndex = _cameraSelect.Items.Add(_connectionInfo.CameraInfo);
                }
            }
            _cameraSelect.SelectedIndex = selectedIndex;

            DataStorage.CameraInfo selected = _cameraSelect.SelectedItem as DataStorage.CameraInfo;
            if (_connectionInfo.CameraInfo != null && !_connectionInfo.CameraInfo.Equals(selected)
                || _connectionInfo.CameraInfo == null && selected != null)
            {
                _connectionInfo.CameraInfo = selected;
            }
        }

        private void ViewImage(string filename)
        {
            if (File.Exists(filename))
            {
                // Image.FromFile keeps the file open for the life of the Bitmap, so the pixels are
                // copied into a new Bitmap and the loaded one is disposed. The jpg can then be
                // overwritten by Refresh or renamed by ValidateName while it is still shown.
                Bitmap tmp = (Bitmap)(Image.FromFile(filename));
                Bitmap bmap = new Bitmap(tmp.Width, tmp.Height);
                using (Graphics graph = Graphics.FromImage(bmap))
                {
                    graph.DrawImage(tmp, 0, 0, tmp.Width, tmp.Height); // Fix for locked filename
                };

                _imageview.Image = bmap;
                tmp.Dispose();
            }
        }
        
        private void SetupRenbedor(String filename)
        {
            // Fix the regkeys needed to launch Renbedor Settings Editor.

            RegistryKey k = Registry.CurrentUser.OpenSubKey(ConfToolGlobals.IntradaRegKey, true);

            if (k == null)
            {
                k = Registry.CurrentUser.CreateSubKey(ConfToolGlobals.IntradaRegKey);
            }

            // The value 2 selects the user defined image below as the editor background.
            k.SetValue("Use image", (int)2); // Use the user defined image.
            k.SetValue("User defined", (String)filename); // Filename & path to background image.
        }

        private void UpdateListViewer()
        {
            TreeNode listItem = null;

            _associatedLists.Nodes.Clear();

            Dictionary<string, bool> associatedDictionary = new Dictionary<string, bool>();
            // The set is used only for lookup, so duplicate list names in RuleLists are harmless.
            foreach (string ruleListName in _connectionInfo.RuleLists)
                associatedDictionary[ruleListName] = true;

            foreach (DataStorage.ListInfo listInfo in _dataStore.Lists)
            {
                // The empty key and image index 0 show each list with the first icon in
                // _imageList.
                listItem = _associatedLists.Nodes.Add("", listInfo.Name, 0, 0);
                if (associatedDictionary.ContainsKey(listInfo.Name))
                    listItem.Checked = true;
            }
            if (_associatedLists.Nodes.Count > 0)
            {
                _associatedLists.Nodes[0].EnsureVisible();
            }

        }

        private bool CheckPortNumber(string portNumber)
        {
            int port = 0;

            string message = "";

            try
            {
                port = int.Parse(portNumber);
                if ((port < 1024) || (port > 65536))
                    message = Resources.InvalidPortNumber;

            }
            catch (Exception)
            {
                message = Resources.InvalidPortNumber;
            }

            if (!String.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        private void UpdateServerDropdown()
        {
            _server.Items.Clear();
            _server.Items.Add(Resources.NoServerSelected);
            int selectedIndex = 0;
            foreach (DataStorage.ServerInfo serverInfo in _dataStore.Servers)
            {
                int index = _server.Items.Add(serverInfo);
                // The server is matched by Host, not by reference, so a ServerInfo loaded
                // separately still selects the right entry.
                if ((_connectionInfo.ServerInfo != null) && (_connectionInfo.ServerInfo.Host == serverInfo.Host))
                {
                    selectedIndex = index;
                }
            }
            _server.SelectedIndex = selectedIndex;
        }

        private void UpdateImageViewer()
        {
            if ((_connectionInfo.ServerInfo != null) && _connectionInfo.ServerInfo.IsConnected)
            {
                // The viewer reconnects only when the system differs, and the device is set only
                // when it changes. This avoids restarting live video on every refresh.
                if (_imageViewer.SystemInfo != _connectionInfo.ServerInfo.SystemInfo)
                {
                    _imageViewer.Connect(_connectionInfo.ServerInfo.SystemInfo);
                }
                Camera selectedCamera = _connectionInfo.GetCamera();
                if (_imageViewer.SelectedDevice != selectedCamera)
                {
                    _imageViewer.SelectedDevice = selectedCamera;
                }
            }
            else
            {
                _imageViewer.Disconnect();
            }
        }

        #endregion Private methods

        #region Private methods invoked by events from the Form

        private void _listViewer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
            {
                TreeNode selectedTreeNode = ((TreeView)sender).SelectedNode;
                // Nodes added by UpdateListViewer are plain TreeNodes. This branch acts only on
                // RadioTreeNode items.
                if (selectedTreeNode is RadioTreeNode)
                {
                    if (!((RadioTreeNode)selectedTreeNode).Selected)
                    {
                        ((RadioTreeNode)selectedTreeNode).Select();
                        SaveData();
                        _dataStore.Updated = true;
                    }
                }
            }
        }

        private void _refresh_Click(object sender, EventArgs e)
        {
            try
            {
                // Both checks compare against display text. A camera must be chosen, and the still
                // is written under the connection name with spaces replaced by underscores.
                if ((_connectionName.Text != "") && (_cameraSelect.Text != Resources.NoCameraSelected))
                {
                    string filename = _connectionName.Text + ".jpg";
                    filename = filename.Replace(" ", "_");
                    string path = ConfToolGlobals.ConfigurationPath;

                    // The configuration folder may not exist yet. CreateDirectory does nothing if
                    // it already does.
                    System.IO.Directory.CreateDirectory(path);
                    string pathAndFilename = Path.Combine(path, filename);

                    // The still is saved first and then loaded back through ViewImage, so the
                    // preview shows exactly what was written to disk.
                    _imageViewer.SaveJpg(pathAndFilename, true);

                    ViewImage(pathAndFilename);
                }
                else
                {
                    _imageview.Image = null;
                }
            } 
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void _server_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isInitializingData)
                return;

            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                DataStorage.ServerInfo selected = _server.SelectedItem as DataStorage.ServerInfo;
                // Index 0 is the "no server" text, so the cast gives null and the connection's
                // server is cleared.
                if (_connectionInfo.ServerInfo != selected)
                {
                    _connectionInfo.ServerInfo = selected;
                }
                if ((selected != null) && !selected.IsConnected)
                {
                    selected.Connect();
                    if (selected.IsConnected)
                    {
                        try
                        {
                            selected.UpdateTransactSources();
                        }
                        catch (DataStorage.TransactSourceException transactSourceException)
                        {
                            MessageBox.Show(transactSourceException.Message, Resources.TransactErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        
                        // After a new connection the list is rebuilt while the flag is false.
                        // Setting SelectedIndex fires this handler again, and that second call
                        // reaches the dropdown updates below, so this call returns here to avoid
                        // doing them twice.
                        UpdateServerDropdown();
                        return;
                    }
                    else
                    {
                        MessageBox.Show(Resources.ServerConnectionFailed, Resources.ServerConnectionFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                UpdateCameraDropdown();
                UpdateTransactSourceDropdown();
                UpdateListViewer();
                UpdateDisplayName();
                FireUpdateDataEvent();
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }

        private void _cameraSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isInitializingData)
                return;

            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                DataStorage.CameraInfo selected = _cameraSelect.SelectedItem as DataStorage.CameraInfo;
                _connectionInfo.CameraInfo = selected;
                UpdateDisplayName();
                UpdateImageViewer();
                FireUpdateDataEvent();
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }

        private void _imageViewer_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState == VideoOS.Sdk.SystemInformation.ConnectStates.Connected)
            {
                // Live playback starts only after the SDK reports the connection as established.
                // Starting it in UpdateImageViewer right after Connect would be too early.
                _imageViewer.SystemInfo.Invalidated = false;
                _imageViewer.PlayLive();
            }
        }

        private void _specificConf_Click(object sender, System.EventArgs e)
        {
            // Create a filename based on _connectionName.Text with a .jpg and .txt file extension.
            // If the .txt file does not exist yet, copy defaults.txt in its place, then launch the editor.

            try
            {
                if((_connectionName.Text != "") && (_cameraSelect.Text != Resources.NoCameraSelected))
                {
                    string path = ConfToolGlobals.ConfigurationPath;

                    System.IO.Directory.CreateDirectory(path);

                    String filename = _connectionName.Text;
                    filename = filename.Replace(" ", "_");

                    String jpgfile = filename + ".jpg";
                    jpgfile = Path.Combine(path, jpgfile);

                    String txtfile = filename + ".txt";
                    txtfile = Path.Combine(path, txtfile);

                    try
                    {
                        // An existing settings file is left untouched, so edits made earlier in
                        // the editor survive. Only a new connection gets a copy of the defaults.
                        if (!File.Exists(txtfile)) // Don't modify existing file
                        {
                            // File doesn't exist copy the defaults.txt file in its place and un-lock it.
                            String directory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                            String default_path = Path.Combine(directory, ConfToolGlobals.RenbedorDefaultSettings);
                            File.Copy(default_path, txtfile);
                            // The copy keeps the attributes of the defaults file. Resetting them
                            // to Normal clears any read-only flag so the editor can write to the
                            // copy.
                            File.SetAttributes(txtfile, FileAttributes.Normal);
                        }
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    // The editor reads its background image path from these registry values. They
                    // must be written before the editor thread starts.
                    SetupRenbedor(jpgfile);

                    _name = filename;

                    // Execute edit program.
                    _thread = new Thread(LaunchRenbedorEditor);
                    _thread.Start();
                }
                else
                {
                    MessageBox.Show("Connection name not specified or no camera selected.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Configuration start error:" + ex.Message);
            }
        }

        // Events from Camera Association Lists

        private void _listViewer_MouseDown(object sender, MouseEventArgs e)
        {
            TreeView listViewer = (TreeView)sender;
            TreeNode selectedTreeNode = listViewer.HitTest(e.Location).Node;
            if ((selectedTreeNode != null) && (selectedTreeNode is RadioTreeNode))
            {
                if (!((RadioTreeNode)selectedTreeNode).Selected)
                {
                    ((RadioTreeNode)selectedTreeNode).Select();
                    SaveData();
                    _dataStore.Updated = true;
                }
            }
        }

        private void Name_TextChanged(object sender, EventArgs e)
        {
            // Name_KeyDown can set the text back to _ConnectionNameOrig. This handler then copies
            // that name into the connection.
            if ((_connectionInfo != null) && !_connectionInfo.Name.Equals(_connectionName.Text))
            {
                _connectionInfo.Name = _connectionName.Text;
                UpdateDisplayName();
                FireUpdateDataEvent();
            }
        }

        private void Name_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Escape) && (_connectionInfo != null))
            {
                // Escape restores the name from the last successful validation. Before the first
                // validation that value is null.
                _connectionName.Text = _ConnectionNameOrig;
            }
        }

        private void Threshold_TextChanged(object sender, EventArgs e)
        {
            if ((_connectionInfo != null) && !_connectionInfo.Threshold.Equals(_threshold.Text))
            {
                _connectionInfo.Threshold = _threshold.Text;
            }
        }

        private void _active_CheckedChanged(object sender, EventArgs e)
        {
            // A connection can be activated only while fewer than AllowedConnections are active.
            // For example, with AllowedConnections of 4 and 4 already active, 4 > 3 and the box is
            // unchecked again. That uncheck calls this handler a second time, which takes the
            // lower branch.
            if (_active.Checked && (DataStorage.GetInstance().GetActiveConnectionCount() > (DataStorage.GetInstance().AllowedConnections - 1)))
            {
                MessageBox.Show(Resources.NumberOfConnections, Resources.NumberOfConnectionsCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _active.Checked = false;
                return;
            }
            if ((_connectionInfo != null) && (_connectionInfo.Active != _active.Checked))
            {
                SetActiveState(_active.Checked);
            }
        }

        private void Name_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !ValidateName();
        }

        private void Threshold_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !ValidateThreshold();
        }

        private void _transactPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isInitializingData)
                return;
            DataStorage.TransactSourceInfo selected = _transactPort.SelectedItem as DataStorage.TransactSourceInfo;
            _connectionInfo.TransactSource = selected;
            FireUpdateDataEvent();
        }
 
        private void _associatedLists_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (_isInitializingData)
                return;
            // The list is rebuilt from every checked node rather than only the node that changed,
            // so it always matches the tree.
            _connectionInfo.RuleLists.Clear();
            foreach (TreeNode listItem in _associatedLists.Nodes)
            {
                if (listItem.Checked)
                    _connectionInfo.RuleLists.Add(listItem.Text);
            }
            _dataStore.Updated = true;
        }

        private void _cameraLocation_TextChanged(object sender, EventArgs e)
        {
            if ((_connectionInfo != null) && (_connectionInfo.Location != _cameraLocation.Text))
            {
                _connectionInfo.Location = _cameraLocation.Text;
            }
        }

        private void _includeAlertImageBox_CheckedChanged(object sender, EventArgs e)
        {
            if (_connectionInfo != null)
            {
                if (!_connectionInfo.IncludeAlertImage.Equals(_includeAlertImageBox.Checked))
                {
                    _connectionInfo.IncludeAlertImage = _includeAlertImageBox.Checked;
                }
            }
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RenbedorConnections));
            this.label = new System.Windows.Forms.Label();
            this._cameraSelect = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._includeAlertImageBox = new System.Windows.Forms.CheckBox();
            this._associatedLists = new System.Windows.Forms.TreeView();
            this._cameraLocation = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this._cameraLocationLabel = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._imageViewer = new VideoOS.Sdk.UI.ImageViewerControl();
            this._imageview = new System.Windows.Forms.PictureBox();
            this._refresh = new System.Windows.Forms.Button();
            this._specificConf = new System.Windows.Forms.Button();
            this._active = new System.Windows.Forms.CheckBox();
            this._connectionName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._transactPort = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._server = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this._threshold = new System.Windows.Forms.TextBox();
            this._tresholdlabel = new System.Windows.Forms.Label();
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imageview)).BeginInit();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(6, 95);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(46, 13);
            this.label.TabIndex = 5;
            this.label.Text = "&Camera:";
            // 
            // _cameraSelect
            // 
            this._cameraSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._cameraSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cameraSelect.FormattingEnabled = true;
            this._cameraSelect.Location = new System.Drawing.Point(9, 111);
            this._cameraSelect.Name = "_cameraSelect";
            this._cameraSelect.Size = new System.Drawing.Size(499, 21);
            this._cameraSelect.TabIndex = 6;
            this._cameraSelect.SelectedIndexChanged += new System.EventHandler(this._cameraSelect_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this._includeAlertImageBox);
            this.groupBox1.Controls.Add(this._associatedLists);
            this.groupBox1.Controls.Add(this._cameraLocation);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this._cameraLocationLabel);
            this.groupBox1.Controls.Add(this.splitContainer1);
            this.groupBox1.Controls.Add(this._active);
            this.groupBox1.Controls.Add(this._connectionName);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this._transactPort);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._server);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this._threshold);
            this.groupBox1.Controls.Add(this._tresholdlabel);
            this.groupBox1.Controls.Add(this._cameraSelect);
            this.groupBox1.Controls.Add(this.label);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(514, 634);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection";
            // 
            // _includeAlertImageBox
            // 
            this._includeAlertImageBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._includeAlertImageBox.AutoSize = true;
            this._includeAlertImageBox.BackColor = System.Drawing.Color.Transparent;
            this._includeAlertImageBox.Location = new System.Drawing.Point(398, 231);
            this._includeAlertImageBox.Name = "_includeAlertImageBox";
            this._includeAlertImageBox.Size = new System.Drawing.Size(115, 17);
            this._includeAlertImageBox.TabIndex = 16;
            this._includeAlertImageBox.Text = "&Include alert image";
            this._includeAlertImageBox.UseVisualStyleBackColor = false;
            this._includeAlertImageBox.CheckedChanged += new System.EventHandler(this._includeAlertImageBox_CheckedChanged);
            // 
            // _associatedLists
            // 
            this._associatedLists.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._associatedLists.CheckBoxes = true;
            this._associatedLists.Location = new System.Drawing.Point(9, 506);
            this._associatedLists.Name = "_associatedLists";
            this._associatedLists.ShowRootLines = false;
            this._associatedLists.Size = new System.Drawing.Size(499, 122);
            this._associatedLists.TabIndex = 15;
            this._associatedLists.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this._associatedLists_AfterCheck);
            this._associatedLists.MouseDown += new System.Windows.Forms.MouseEventHandler(this._listViewer_MouseDown);
            this._associatedLists.KeyDown += new System.Windows.Forms.KeyEventHandler(this._listViewer_KeyDown);
            // 
            // _cameraLocation
            // 
            this._cameraLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._cameraLocation.Location = new System.Drawing.Point(9, 151);
            this._cameraLocation.Name = "_cameraLocation";
            this._cameraLocation.Size = new System.Drawing.Size(499, 20);
            this._cameraLocation.TabIndex = 8;
            this._cameraLocation.TextChanged += new System.EventHandler(this._cameraLocation_TextChanged);
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 490);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(82, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Associated &lists:";
            // 
            // _cameraLocationLabel
            // 
            this._cameraLocationLabel.AutoSize = true;
            this._cameraLocationLabel.Location = new System.Drawing.Point(6, 135);
            this._cameraLocationLabel.Name = "_cameraLocationLabel";
            this._cameraLocationLabel.Size = new System.Drawing.Size(86, 13);
            this._cameraLocationLabel.TabIndex = 7;
            this._cameraLocationLabel.Text = "Camera &location:";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(7, 264);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._imageViewer);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this._imageview);
            this.splitContainer1.Panel2.Controls.Add(this._refresh);
            this.splitContainer1.Panel2.Controls.Add(this._specificConf);
            this.splitContainer1.Size = new System.Drawing.Size(501, 217);
            this.splitContainer1.SplitterDistance = 245;
            this.splitContainer1.TabIndex = 13;
            // 
            // _imageViewer
            // 
            this._imageViewer.AllowMouseControlledPtz = true;
            this._imageViewer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._imageViewer.DisplayCameraName = false;
            this._imageViewer.DisplayLiveIndicator = false;
            this._imageViewer.DisplayTimestamp = false;
            this._imageViewer.HeaderVisible = true;
            this._imageViewer.Location = new System.Drawing.Point(2, 0);
            this._imageViewer.MaintainImageAspectRatio = true;
            this._imageViewer.Mode = VideoOS.Sdk.UI.ViewerMode.SingleView;
            this._imageViewer.Name = "_imageViewer";
            this._imageViewer.PlaybackDirection = VideoOS.Sdk.UI.PlayDirection.Forward;
            this._imageViewer.PlaybackMode = VideoOS.Sdk.UI.PlayModes.Play;
            this._imageViewer.PlaybackSpeed = 1D;
            this._imageViewer.PlaybackStartCommand = VideoOS.Sdk.UI.TimeStartCommands.PlayStart;
            this._imageViewer.PlaybackTime = new System.DateTime(2010, 2, 3, 10, 44, 45, 269);
            this._imageViewer.SelectedDevice = null;
            this._imageViewer.Size = new System.Drawing.Size(240, 185);
            this._imageViewer.TabIndex = 0;
            this._imageViewer.ConnectionStateChanged += new VideoOS.Sdk.SystemInformation.ConnectionStateChangedEventHandler(this._imageViewer_ConnectionStateChanged);
            // 
            // _imageview
            // 
            this._imageview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._imageview.BackColor = System.Drawing.SystemColors.ControlText;
            this._imageview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._imageview.Location = new System.Drawing.Point(0, 0);
            this._imageview.Name = "_imageview";
            this._imageview.Size = new System.Drawing.Size(252, 185);
            this._imageview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._imageview.TabIndex = 25;
            this._imageview.TabStop = false;
            // 
            // _refresh
            // 
            this._refresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._refresh.Location = new System.Drawing.Point(170, 191);
            this._refresh.Name = "_refresh";
            this._refresh.Size = new System.Drawing.Size(83, 23);
            this._refresh.TabIndex = 1;
            this._refresh.Text = "&Refresh";
            this._refresh.UseVisualStyleBackColor = true;
            this._refresh.Click += new System.EventHandler(this._refresh_Click);
            // 
            // _specificConf
            // 
            this._specificConf.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._specificConf.Location = new System.Drawing.Point(76, 191);
            this._specificConf.Name = "_specificConf";
            this._specificConf.Size = new System.Drawing.Size(88, 23);
            this._specificConf.TabIndex = 0;
            this._specificConf.Text = "C&onfiguration...";
            this._specificConf.UseVisualStyleBackColor = true;
            this._specificConf.Click += new System.EventHandler(this._specificConf_Click);
            // 
            // _active
            // 
            this._active.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._active.AutoSize = true;
            this._active.BackColor = System.Drawing.Color.Transparent;
            this._active.Checked = true;
            this._active.CheckState = System.Windows.Forms.CheckState.Checked;
            this._active.Location = new System.Drawing.Point(457, 34);
            this._active.Name = "_active";
            this._active.Size = new System.Drawing.Size(56, 17);
            this._active.TabIndex = 2;
            this._active.Text = "&Active";
            this._active.UseVisualStyleBackColor = false;
            this._active.CheckedChanged += new System.EventHandler(this._active_CheckedChanged);
            // 
            // _connectionName
            // 
            this._connectionName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._connectionName.Location = new System.Drawing.Point(9, 32);
            this._connectionName.Name = "_connectionName";
            this._connectionName.Size = new System.Drawing.Size(442, 20);
            this._connectionName.TabIndex = 1;
            this._connectionName.TextChanged += new System.EventHandler(this.Name_TextChanged);
            this._connectionName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Name_KeyDown);
            this._connectionName.Validating += new System.ComponentModel.CancelEventHandler(this.Name_Validating);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "&Name:";
            // 
            // _transactPort
            // 
            this._transactPort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._transactPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._transactPort.Location = new System.Drawing.Point(9, 229);
            this._transactPort.Name = "_transactPort";
            this._transactPort.Size = new System.Drawing.Size(383, 21);
            this._transactPort.TabIndex = 12;
            this._transactPort.SelectedIndexChanged += new System.EventHandler(this._transactPort_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 213);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "&Transact source:";
            // 
            // _server
            // 
            this._server.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._server.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._server.FormattingEnabled = true;
            this._server.Location = new System.Drawing.Point(9, 71);
            this._server.Name = "_server";
            this._server.Size = new System.Drawing.Size(499, 21);
            this._server.TabIndex = 4;
            this._server.SelectedIndexChanged += new System.EventHandler(this._server_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "&Server:";
            // 
            // _threshold
            // 
            this._threshold.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._threshold.Location = new System.Drawing.Point(9, 190);
            this._threshold.Name = "_threshold";
            this._threshold.Size = new System.Drawing.Size(499, 20);
            this._threshold.TabIndex = 10;
            this._threshold.TextChanged += new System.EventHandler(this.Threshold_TextChanged);
            this._threshold.Validating += new System.ComponentModel.CancelEventHandler(this.Threshold_Validating);
            // 
            // _tresholdlabel
            // 
            this._tresholdlabel.AutoSize = true;
            this._tresholdlabel.Location = new System.Drawing.Point(6, 174);
            this._tresholdlabel.Name = "_tresholdlabel";
            this._tresholdlabel.Size = new System.Drawing.Size(180, 13);
            this._tresholdlabel.TabIndex = 9;
            this._tresholdlabel.Text = "&Minimum confidence level (0...1000):";
            // 
            // _imageList
            // 
            this._imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imageList.ImageStream")));
            this._imageList.TransparentColor = System.Drawing.Color.Transparent;
            this._imageList.Images.SetKeyName(0, "List 16 n p.png");
            this._imageList.Images.SetKeyName(1, "radio_unchecked.bmp");
            this._imageList.Images.SetKeyName(2, "radio_checked.bmp");
            // 
            // RenbedorConnections
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.Name = "RenbedorConnections";
            this.Size = new System.Drawing.Size(520, 640);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._imageview)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.ComboBox _cameraSelect;
        private VideoOS.Sdk.UI.ImageViewerControl _imageViewer;
        private System.Windows.Forms.Button _specificConf;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox _threshold;
        private System.Windows.Forms.Label _tresholdlabel;
        private System.Windows.Forms.ComboBox _server;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox _transactPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox _connectionName;
        private System.Windows.Forms.CheckBox _active;
        private System.Windows.Forms.Button _refresh;
        private System.Windows.Forms.PictureBox _imageview;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView _associatedLists;
        private System.Windows.Forms.TextBox _cameraLocation;
        private System.Windows.Forms.Label _cameraLocationLabel;
        private System.Windows.Forms.ImageList _imageList;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox _includeAlertImageBox;
    }

}
