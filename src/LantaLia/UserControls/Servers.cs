namespace LantaLia.UserControls
{
    using LantaLia.Configuration.UserControls;
    using System;
    using System.Windows.Forms;
    using VideoOS.Sdk.SystemInformation;
    using Resources = LantaLia.Configuration.Properties.Resources;

    /// <summary>
    /// Panel of a server node: the address, user, password and authentication of one server of
    /// the video system, and its cameras while it is connected. Each edit goes straight into the
    /// ServerInfo, whose setters drop the connection.
    /// </summary>
    public class Servers : ConfPanel
    {
        private DataStorage.ServerInfo _serverInfo;
        private bool _isInitializingData;

        public DataStorage.ServerInfo ServerInfo
        {
            get { return _serverInfo; }
        }

        public Servers()
        {
            InitializeComponent();
            foreach (AuthenticationType authentication in Enum.GetValues(typeof(AuthenticationType)))
                _authentication.Items.Add(authentication);
        }

        public override void SetConfigurationData(object data)
        {
            _serverInfo = (DataStorage.ServerInfo)data;
            if (_serverInfo != null)
            {
                _isInitializingData = true;
                _serverAddress.Text = _serverInfo.Host;
                _userName.Text = _serverInfo.User;
                _password.Text = _serverInfo.Password;
                _authentication.SelectedItem = _serverInfo.Authentication;
                _isInitializingData = false;
                RefreshData();
            }
        }

        /// <summary>
        /// Lists the cameras of a connected server and updates the node's text.
        /// </summary>
        public override void RefreshData()
        {
            _cameras.Items.Clear();
            if (_serverInfo.IsConnected)
            {
                foreach (DataStorage.CameraInfo cameraInfo in _serverInfo.CameraInfos)
                    _cameras.Items.Add(cameraInfo);
            }
            FireUpdateDataEvent();
        }

        public override void UpdateUserData()
        {
            RefreshData();
        }

        public override bool ValidateInput()
        {
            return ValidateAddress();
        }

        private bool ValidateAddress()
        {
            string address = _serverAddress.Text.Trim();
            if (address == "")
            {
                MessageBox.Show(Resources.ServerEmptyAddressMessage, Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            if (DataStorage.GetInstance().GetServerCount(address) > 1)
            {
                MessageBox.Show(String.Format(Resources.ServerAlreadyExists, address), Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }

        #region EventHandling
        private void Setting_Changed(object sender, EventArgs e)
        {
            if (_isInitializingData || _serverInfo == null)
                return;
            if (sender == _serverAddress && _serverInfo.Host != _serverAddress.Text.Trim())
                _serverInfo.Host = _serverAddress.Text;
            else if (sender == _userName && _serverInfo.User != _userName.Text.Trim())
                _serverInfo.User = _userName.Text;
            else if (sender == _password && _serverInfo.Password != _password.Text)
                _serverInfo.Password = _password.Text;
            else if (sender == _authentication && !_serverInfo.Authentication.Equals(_authentication.SelectedItem))
                _serverInfo.Authentication = (AuthenticationType)_authentication.SelectedItem;
            RefreshData();
        }

        private void _serverAddress_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !ValidateAddress();
        }
        #endregion

        #region Component code
        private GroupBox groupBox1;
        private Label label1;
        private TextBox _serverAddress;
        private Label label2;
        private TextBox _userName;
        private Label label3;
        private TextBox _password;
        private Label label4;
        private ComboBox _authentication;
        private Label label5;
        private ListBox _cameras;

        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.label1 = new Label();
            this._serverAddress = new TextBox();
            this.label2 = new Label();
            this._userName = new TextBox();
            this.label3 = new Label();
            this._password = new TextBox();
            this.label4 = new Label();
            this._authentication = new ComboBox();
            this.label5 = new Label();
            this._cameras = new ListBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            AnchorStyles topWide = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // labels
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 16);
            this.label1.Text = "&Address:";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 55);
            this.label2.Text = "&User:";
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 94);
            this.label3.Text = "&Password:";
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 133);
            this.label4.Text = "Au&thentication:";
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 173);
            this.label5.Text = "&Cameras:";
            // 
            // _serverAddress
            // 
            this._serverAddress.Anchor = topWide;
            this._serverAddress.Location = new System.Drawing.Point(9, 32);
            this._serverAddress.Name = "_serverAddress";
            this._serverAddress.Size = new System.Drawing.Size(499, 20);
            this._serverAddress.TabIndex = 1;
            this._serverAddress.TextChanged += new System.EventHandler(this.Setting_Changed);
            this._serverAddress.Validating += new System.ComponentModel.CancelEventHandler(this._serverAddress_Validating);
            // 
            // _userName
            // 
            this._userName.Anchor = topWide;
            this._userName.Location = new System.Drawing.Point(9, 71);
            this._userName.Name = "_userName";
            this._userName.Size = new System.Drawing.Size(499, 20);
            this._userName.TabIndex = 3;
            this._userName.TextChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // _password
            // 
            this._password.Anchor = topWide;
            this._password.Location = new System.Drawing.Point(9, 110);
            this._password.Name = "_password";
            this._password.PasswordChar = '*';
            this._password.Size = new System.Drawing.Size(499, 20);
            this._password.TabIndex = 5;
            this._password.TextChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // _authentication
            // 
            this._authentication.Anchor = topWide;
            this._authentication.DropDownStyle = ComboBoxStyle.DropDownList;
            this._authentication.Location = new System.Drawing.Point(9, 149);
            this._authentication.Name = "_authentication";
            this._authentication.Size = new System.Drawing.Size(499, 21);
            this._authentication.TabIndex = 7;
            this._authentication.SelectedIndexChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // _cameras
            // 
            this._cameras.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._cameras.Location = new System.Drawing.Point(9, 189);
            this._cameras.Name = "_cameras";
            this._cameras.Size = new System.Drawing.Size(499, 433);
            this._cameras.TabIndex = 9;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.AddRange(new Control[] {
                this.label1, this._serverAddress, this.label2, this._userName, this.label3, this._password,
                this.label4, this._authentication, this.label5, this._cameras });
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(514, 634);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server";
            // 
            // Servers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.groupBox1);
            this.Name = "Servers";
            this.Size = new System.Drawing.Size(520, 640);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
