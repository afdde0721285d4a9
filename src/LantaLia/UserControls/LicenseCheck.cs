/*
 * A configuration panel that shows this machine's MAC address, takes a software license code (SLC)
 * and a connection license key (CLK), and works out how many connections are allowed. RefreshData
 * loads the stored codes from the shared DataStorage instance into the text boxes, recomputes the
 * allowed count for the current installation type and redraws the status label. The two Set
 * buttons both go through ChangeLicense, which may ask the user to confirm dropping active
 * connections before it stores the new count. They then save the code and raise CLKChangedEvent.
 * An Application.Idle handler keeps the buttons and the CLK box enabled or disabled as the user
 * types.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using LantaLia.Configuration;
using LantaLia.Configuration.UserControls;
namespace LantaLia.UserControls
{
    using Properties = LantaLia.Configuration.Properties;

    /// <summary>
    /// Pairs a Guid identifier with a port string, both given to the constructor and replaceable
    /// through the properties.
    /// </summary>
    public class SourceInfo
    {
        private Guid _id;
        private string _port;

        public Guid SourceID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string SourcePort
        {
            get { return _port; }
            set { _port = value; }
        }

        public SourceInfo(Guid id, string port)
        {
            _id = id;
            _port = port;
        }
    }

    public class LicenseCheck : ConfPanel
    {
        #region Data
        /// <summary>
        /// Copied from the status label at the end of UpdateLicenseInfo, so callers can read the
        /// status without reaching into the label.
        /// </summary>
        private string _licenseStatus;

        public string LicenseStatus
        {
            get { return _licenseStatus; }
            set { _licenseStatus = value; }
        }
        private Color _licenseStatusColor;

        public Color LicenseStatusColor
        {
            get { return _licenseStatusColor; }
            set { _licenseStatusColor = value; }
        }
        /// <summary>
        /// Shared store from DataStorage.GetInstance; the stored SLC, CLK and AllowedConnections
        /// are read and written through it.
        /// </summary>
        private DataStorage _dataStore = DataStorage.GetInstance();
        #endregion

        #region Event
        public delegate void ConnectionLicenseKeyChanged();
        /// <summary>
        /// The event is static, so subscribers hear about a change made on any LicenseCheck
        /// instance; LicenseHasChanged raises it only after a successful Set.
        /// </summary>
        public static event ConnectionLicenseKeyChanged CLKChangedEvent;
        #endregion

        #region Public methods
        public LicenseCheck()
        {            
            InitializeComponent();
            // The MAC address is read through WMI once, at construction, and never refreshed.
            _txMAC.Text = GetMACAddress();
            // From here on Application_Idle runs each time the message loop goes idle.
            Application.Idle += new EventHandler(Application_Idle);
        } // end LicenseCheck

        /// <summary>
        /// Set configuration data for the user control
        /// </summary> 
        public override void SetConfigurationData(object data)
        {
            //No configuration data as such.
            RefreshData();
        }

        /// <summary>
        /// Refresh data
        /// </summary> 
        public override void RefreshData()
        {
            // The CLK text box is filled before CalculateLicenses runs, because that method reads
            // the key from _txCLK and not from the store.
            _txSLC.Text = _dataStore.SoftwareLicenseCode;
            _txCLK.Text = _dataStore.ConnectionLicenseKey;
            InstallationType.RefreshInstallationType();
            int conns = CalculateLicenses(InstallationType.InstType);
            // The store is written only when the recomputed count differs from the one it holds.
            if (_dataStore.AllowedConnections != conns)
            {
                _dataStore.AllowedConnections = conns;
            }
            UpdateLicenseInfo();
            FireUpdateDataEvent();
        } // end RefreshData

        /// <summary>
        /// Validate input
        /// </summary>
        /// <returns>True if input is OK.</returns>
        public override bool ValidateInput()
        {
            return ValidateCLK() && ValidateSLC();
        } // end ValidateInput

        /// <summary>
        /// Validate Connection License Key
        /// </summary>
        private bool ValidateCLK()
        {
            return true;
        }

        /// <summary>
        /// Validate Software License Code
        /// </summary>
        private bool ValidateSLC()
        {
            return true;
        }

        /// <summary>
        /// Calculate Allowed connections based on licensekey and serial
        /// </summary>
        /// <returns>Allowed connections</returns>
        private int CalculateLicenses(int instType)
        {
            VideoOS.Analytics.Check check = new VideoOS.Analytics.Check();

            // Installation type 0 is the trial case and gets the fixed AllowedConnectionsTrial
            // count without any key. Otherwise an empty CLK yields -1, which keeps the Set CLK
            // button disabled and which ChangeLicense clamps to 0. A non-empty key is checked
            // against ConfToolGlobals.SerialNumber.
            if (instType == 0)
                return InstallationType.AllowedConnectionsTrial;
            else
            {
                if (_txCLK.Text == "")
                    return -1;
                return check.LicensCheck(_txCLK.Text, ConfToolGlobals.SerialNumber);
            }
        }
         /// <summary>
        /// Update text about license status
        /// </summary>
        private void UpdateLicenseInfo()
        {
            // For a trial, a positive number of days from TrialPeriodHasExpired shows the days
            // left in blue, and zero or less shows expired in red. Outside the trial, an empty key
            // or a count of zero or less shows red, and a positive AllowedConnections shows the
            // count in blue.
            if (InstallationType.InstType == 0)
            {
                // Check
                int days = InstallationType.TrialPeriodHasExpired();
                if (days > 0)
                {
                    _lbConnections.Text = string.Format(Properties.Resources.TrialVersionDays, days);
                    _lbConnections.ForeColor = Color.Blue;
                }
                else
                {
                    _lbConnections.Text = Properties.Resources.TrialVersionExpired;
                    _lbConnections.ForeColor = Color.Red;
                }
            }
            else 
            {  // Not a trial version
                if (_txCLK.Text == "")
                {
                    _lbConnections.Text = Properties.Resources.NoLicenseKey;
                    _lbConnections.ForeColor = Color.Red;
                }
                else if (_dataStore.AllowedConnections > 0)
                {
                    _lbConnections.Text = string.Format(Properties.Resources.ValidLicenses, _dataStore.AllowedConnections);
                    _lbConnections.ForeColor = Color.Blue;
                }
                else
                {
                    _lbConnections.Text = Properties.Resources.LicenseNotValid;
                    _lbConnections.ForeColor = Color.Red;
                }
            }
            LicenseStatus = _lbConnections.Text;
            LicenseStatusColor = _lbConnections.ForeColor;
        } // end UpdateLicenseInfo

        /// <summary>
        /// get MAC address
        /// </summary>
        /// <returns>MAC address</returns>
        private string GetMACAddress()
        {
            // Takes the MacAddress of the first adapter configuration whose IPEnabled is true.
            // Every object is still disposed. If none qualifies, the result is empty; colons
            // become dashes, so 00:1A:2B:3C:4D:5E shows as 00-1A-2B-3C-4D-5E.
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string macAddress = string.Empty;
            foreach (ManagementObject mo in moc)
            {
                if (macAddress == string.Empty)
                {
                    if ((bool)mo["IPEnabled"] == true) macAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }
            macAddress = macAddress.Replace(":", "-");
            return macAddress;
        } // end GetMACAddress
        #endregion

        #region Event handling
        /// <summary>
        /// Copy mac address to clipboard
        /// </summary>
        private void _copyMAC_Click(object sender, EventArgs e)
        {
            Clipboard.SetDataObject(_txMAC.Text);
        }

        /// <summary>
        /// Set new license code
        /// </summary>
        private void _setSLC_Click(object sender, EventArgs e)
        {
            // No valid SLC
            if (!InstallationType.CheckSoftwareLicenseCode(_txSLC.Text))
            {
                // For a code that fails the check, show a warning, return focus to the box and
                // store nothing.
                MessageBox.Show(Properties.Resources.InvalidSoftwareLicenseCode,
                    Properties.Resources.InvalidInputCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                _txSLC.Focus();
                return;
            }

            // SLC OK, now do the change
            if (ChangeLicense(InstallationType.GetInstallationType(_txSLC.Text)))
            {
                // ChangeLicense has already stored the connection count for the installation type
                // taken from the new SLC. The code itself is saved only if the user did not
                // decline, and only then is the license info refreshed.
                _dataStore.SoftwareLicenseCode = _txSLC.Text;
                InstallationType.SetSoftwareLicenseCode(_dataStore.SoftwareLicenseCode);
                LicenseHasChanged();
                //refresh the titlebar with the new data
                MainForm.GetInstance().UpdateTitlebar(true);
            }
        } // end _setSLC_Click

        /// <summary>
        /// Change allowed connections
        /// </summary>
        /// <param name="instType">Installation type</param>
        /// <returns>True if change was performed</returns>
        private bool ChangeLicense(int instType)
        {
            int newConns = -1;
            int activeConns = 0;

            // Negative results are clamped to 0. For example, a new count of 3 with 5 active
            // connections asks about losing 2; answering No returns false and leaves
            // AllowedConnections unchanged.
            newConns = CalculateLicenses(instType);
            newConns = Math.Max(newConns, 0);
            activeConns = _dataStore.GetActiveConnectionCount();
            if (newConns < activeConns)
            {
                string question = string.Format(Properties.Resources.LessAllowedConnections,
                    (_dataStore.GetActiveConnectionCount() - (newConns < 0 ? 0 : newConns)));
                if (MessageBox.Show(question,
                    Properties.Resources.LessAllowedConnectionsCaption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    != DialogResult.Yes)
                    return false;
            }
            _dataStore.AllowedConnections = newConns;
            return true;
        }

        /// <summary>
        /// License has changed - update and force connect
        /// </summary>
        private void LicenseHasChanged()
        {
            // The status label is redrawn first, then the panel's update event fires, then the
            // static CLKChangedEvent.
            UpdateLicenseInfo();
            FireUpdateDataEvent();
            CLKChangedEvent();
        }

        /// <summary>
        /// Set connection license 
        /// </summary>
        private void _setCLK_Click(object sender, EventArgs e)
        {
            // A key equal to the stored one returns before any prompt or recalculation.
            if (_txCLK.Text.Equals(_dataStore.ConnectionLicenseKey)) // No change
                return;
            // The new key is not stored yet, but CalculateLicenses reads it from _txCLK, so the
            // count reflects the key being set.
            if (ChangeLicense(InstallationType.InstType))
            {
                _dataStore.ConnectionLicenseKey = _txCLK.Text;
                InstallationType.SetConnectionLicenseKey(_dataStore.ConnectionLicenseKey);
                LicenseHasChanged();
            }
        } // end _setCLK_Click

        /// <summary>
        /// Used to set enable/disable on various buttons and textfields based on SLC and CLK
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            try
            {
                // Installation types 1 and 2 count as a new install. Set SLC is enabled only when
                // the text differs from the stored code, the type is 1 or 2, and the code passes
                // the check.
                int type = InstallationType.GetInstallationType(_txSLC.Text);
                bool newInstall = type == 2 || type == 1;
                bool validSLC = InstallationType.CheckSoftwareLicenseCode(_txSLC.Text);

                _btnSetSLC.Enabled =
                        !_txSLC.Text.Equals(_dataStore.SoftwareLicenseCode) &&
                        newInstall && validSLC;
                // Set CLK is enabled when the key differs from the stored one and
                // CalculateLicenses is at least 0. That holds in the trial case or for a non-empty
                // key, so the key check runs on every idle pass.
                _btnSetCLK.Enabled =
                    !_txCLK.Text.Equals(_dataStore.ConnectionLicenseKey) &&
                    CalculateLicenses(InstallationType.InstType) >= 0;

                // If any check throws, the catch below swallows it and the assignments after it
                // are skipped for that pass.
                _txCLK.Enabled = newInstall && validSLC ;
            }
            catch
            {

            }
        }
        #endregion

        #region Designer
        /// <summary>
        /// Container for designer components; Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private GroupBox groupBox1;
        private TextBox _txCLK;
        private TextBox _txMAC;
        private Label label2;
        private Label _lbConnections;
        public Button _btnSetCLK;
        private TextBox _txSLC;
        private Label label3;
        public Button _btnSetSLC;
        public Button _btnCopyMAC;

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

        /// <summary>
        /// Lays out the MAC, SLC and CLK rows inside one group box, each with a button on the
        /// right. Only the three buttons get Click handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.groupBox1 = new GroupBox();
            this._lbConnections = new Label();
            this._txSLC = new TextBox();
            this.label3 = new Label();
            this._txCLK = new TextBox();
            this._btnCopyMAC = new Button();
            this._btnSetSLC = new Button();
            this._txMAC = new TextBox();
            this._btnSetCLK = new Button();
            this.label2 = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 100);
            this.label1.Name = "label1";
            this.label1.Size = new Size(153, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Connection &License key (CLK):";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this._lbConnections);
            this.groupBox1.Controls.Add(this._txSLC);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this._txCLK);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._btnCopyMAC);
            this.groupBox1.Controls.Add(this._btnSetSLC);
            this.groupBox1.Controls.Add(this._txMAC);
            this.groupBox1.Controls.Add(this._btnSetCLK);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(514, 634);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "License management";
            // 
            // _lbConnections
            // 
            this._lbConnections.AutoSize = true;
            this._lbConnections.ForeColor = Color.Red;
            this._lbConnections.Location = new Point(6, 139);
            this._lbConnections.Name = "_lbConnections";
            this._lbConnections.Size = new Size(97, 13);
            this._lbConnections.TabIndex = 9;
            this._lbConnections.Text = "No active licenses.";
            // 
            // _txSLC
            // 
            this._txSLC.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._txSLC.Location = new Point(9, 77);
            this._txSLC.Name = "_txSLC";
            this._txSLC.Size = new Size(425, 20);
            this._txSLC.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(6, 61);
            this.label3.Name = "label3";
            this.label3.Size = new Size(149, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Software License &Code (SLC):";
            // 
            // _txCLK
            // 
            this._txCLK.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._txCLK.Location = new Point(9, 116);
            this._txCLK.Name = "_txCLK";
            this._txCLK.Size = new Size(425, 20);
            this._txCLK.TabIndex = 7;
            // 
            // _btnCopyMAC
            // 
            this._btnCopyMAC.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._btnCopyMAC.Location = new Point(440, 37);
            this._btnCopyMAC.Name = "_btnCopyMAC";
            this._btnCopyMAC.Size = new Size(68, 22);
            this._btnCopyMAC.TabIndex = 2;
            this._btnCopyMAC.Text = "Cop&y";
            this._btnCopyMAC.UseVisualStyleBackColor = true;
            this._btnCopyMAC.Click += new EventHandler(this._copyMAC_Click);
            // 
            // _btnSetSLC
            // 
            this._btnSetSLC.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._btnSetSLC.Location = new Point(440, 76);
            this._btnSetSLC.Name = "_btnSetSLC";
            this._btnSetSLC.Size = new Size(68, 22);
            this._btnSetSLC.TabIndex = 5;
            this._btnSetSLC.Text = "Se&t";
            this._btnSetSLC.UseVisualStyleBackColor = true;
            this._btnSetSLC.Click += new EventHandler(this._setSLC_Click);
            // 
            // _txMAC
            // 
            this._txMAC.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._txMAC.Location = new Point(9, 38);
            this._txMAC.Name = "_txMAC";
            this._txMAC.ReadOnly = true;
            this._txMAC.Size = new Size(425, 20);
            this._txMAC.TabIndex = 1;
            // 
            // _btnSetCLK
            // 
            this._btnSetCLK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._btnSetCLK.Location = new Point(440, 115);
            this._btnSetCLK.Name = "_btnSetCLK";
            this._btnSetCLK.Size = new Size(68, 22);
            this._btnSetCLK.TabIndex = 8;
            this._btnSetCLK.Text = "S&et";
            this._btnSetCLK.UseVisualStyleBackColor = true;
            this._btnSetCLK.Click += new EventHandler(this._setCLK_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Size = new Size(150, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "&MAC address for this machine:";
            // 
            // LicenseCheck
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "LicenseCheck";
            this.Size = new Size(520, 640);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
