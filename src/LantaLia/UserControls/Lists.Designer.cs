namespace LantaLia.UserControls
{
    using LantaLia.Configuration.UserControls;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public class Lists : ConfPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component code
        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this._listDescription = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this._listName = new System.Windows.Forms.TextBox();
            this._listItems = new System.Windows.Forms.ListBox();
            this._browse = new System.Windows.Forms.Button();
            this._openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._deleteButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this._priority = new System.Windows.Forms.NumericUpDown();
            this._insertItem = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this._addItemText = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._priority)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Name:";
            // 
            // _listDescription
            // 
            this._listDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._listDescription.Location = new System.Drawing.Point(9, 71);
            this._listDescription.Multiline = true;
            this._listDescription.Name = "_listDescription";
            this._listDescription.Size = new System.Drawing.Size(499, 120);
            this._listDescription.TabIndex = 5;
            this._listDescription.TextChanged += new System.EventHandler(this.Description_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "De&scription:";
            // 
            // _listName
            // 
            this._listName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._listName.Location = new System.Drawing.Point(9, 32);
            this._listName.Name = "_listName";
            this._listName.Size = new System.Drawing.Size(418, 20);
            this._listName.TabIndex = 1;
            this._listName.TextChanged += new System.EventHandler(this.Name_TextChanged);
            this._listName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Name_KeyDown);
            this._listName.Validating += new System.ComponentModel.CancelEventHandler(this._listName_Validating);
            // 
            // _listItems
            // 
            this._listItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._listItems.FormattingEnabled = true;
            this._listItems.HorizontalScrollbar = true;
            this._listItems.Location = new System.Drawing.Point(9, 262);
            this._listItems.Name = "_listItems";
            this._listItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this._listItems.Size = new System.Drawing.Size(419, 355);
            this._listItems.TabIndex = 10;
            this._listItems.SelectedIndexChanged += new System.EventHandler(this._listItems_SelectedIndexChanged);
            // 
            // _browse
            // 
            this._browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._browse.Location = new System.Drawing.Point(434, 289);
            this._browse.Name = "_browse";
            this._browse.Size = new System.Drawing.Size(75, 22);
            this._browse.TabIndex = 12;
            this._browse.Text = "Im&port...";
            this._browse.UseVisualStyleBackColor = true;
            this._browse.Click += new System.EventHandler(this._browse_Click);
            // 
            // _openFileDialog1
            // 
            this._openFileDialog1.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this._deleteButton);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this._priority);
            this.groupBox1.Controls.Add(this._insertItem);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this._addItemText);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this._browse);
            this.groupBox1.Controls.Add(this._listItems);
            this.groupBox1.Controls.Add(this._listName);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this._listDescription);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(514, 634);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "List";
            // 
            // _deleteButton
            // 
            this._deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._deleteButton.Location = new System.Drawing.Point(434, 261);
            this._deleteButton.Name = "_deleteButton";
            this._deleteButton.Size = new System.Drawing.Size(75, 22);
            this._deleteButton.TabIndex = 11;
            this._deleteButton.Text = "&Delete";
            this._deleteButton.UseVisualStyleBackColor = true;
            this._deleteButton.Click += new System.EventHandler(this._deleteButton_Click);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(430, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "P&riority:";
            // 
            // _priority
            // 
            this._priority.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._priority.Location = new System.Drawing.Point(433, 32);
            this._priority.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._priority.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._priority.Name = "_priority";
            this._priority.Size = new System.Drawing.Size(75, 20);
            this._priority.TabIndex = 3;
            this._priority.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._priority.ValueChanged += new System.EventHandler(this._priority_ValueChanged);
            // 
            // _insertItem
            // 
            this._insertItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._insertItem.Location = new System.Drawing.Point(434, 218);
            this._insertItem.Name = "_insertItem";
            this._insertItem.Size = new System.Drawing.Size(75, 22);
            this._insertItem.TabIndex = 8;
            this._insertItem.Text = "In&sert";
            this._insertItem.UseVisualStyleBackColor = true;
            this._insertItem.Click += new System.EventHandler(this._insertItem_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 203);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "New &item:";
            // 
            // _addItemText
            // 
            this._addItemText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._addItemText.Location = new System.Drawing.Point(9, 219);
            this._addItemText.Name = "_addItemText";
            this._addItemText.Size = new System.Drawing.Size(419, 20);
            this._addItemText.TabIndex = 7;
            this._addItemText.KeyDown += new System.Windows.Forms.KeyEventHandler(this._addItemText_KeyDown);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 246);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(53, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "&List items:";
            // 
            // Lists
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.groupBox1);
            this.Name = "Lists";
            this.Size = new System.Drawing.Size(520, 640);
            this.Leave += new System.EventHandler(this.Lists_Leave);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._priority)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        public string Listname
        {
            get
            {
                return this._listname;
            }

            set
            {
                this._listname = value;
            }
        }
        public Font ListFont
        {
            get
            {
                return this._listFont;
            }

            set
            {
                this._listFont = value;
            }
        }

        public DataStorage.ListInfo ListInfo
        {
            get
            {
                return this._listInfo;
            }
            set
            {
                this._listInfo = value;
            }
        }

        private string _ListNameOrig;
        private string _listname;
        private Font _listFont;
        protected DataStorage _dataStore = DataStorage.GetInstance();
        private DataStorage.ListInfo _listInfo;
        private Label label1;
        public TextBox _listDescription;
        private Label label2;
        public TextBox _listName;
        private ListBox _listItems;
        private Button _browse;
        private System.Windows.Forms.OpenFileDialog _openFileDialog1;
        private GroupBox groupBox1;
        private Label label5;
        private Button _insertItem;
        private Label label4;
        private TextBox _addItemText;
        private System.Collections.ArrayList _items = new System.Collections.ArrayList();
        private System.Windows.Forms.NumericUpDown _priority;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button _deleteButton;



        public Lists()
        {
            InitializeComponent();
            this.Listname = "";
            this.ListFont = this.Font;

            _deleteButton.Enabled = false;
        }

        public override void SetConfigurationData(object data)
        {
            this._listInfo = (DataStorage.ListInfo)data;
            if (this._listInfo != null)
            {
                this._listName.Text = this._listInfo.Name;
                this._listDescription.Text = this._listInfo.Description;
                this._listItems.Items.Clear();

                if (this._listInfo.Priority != "")
                {
                    this._priority.Value = int.Parse(this._listInfo.Priority);
                }

                this.Listname = this._listInfo.Name;

                this._items = this._listInfo.Rules;

                try
                {
                    int.Parse(this._listInfo.Color);
                }
                catch
                {
                    Color.Black.ToArgb();
                }

                foreach (DataStorage.RuleInfo str in this._items)
                {
                    this._listItems.Items.Add(str.ObjectName);
                }

                this._ListNameOrig = this._listInfo.Name;
            }
        }

        public override void SaveData()
        {

        }
        public override bool ValidateInput()
        {
            return ValidateName();
        }

        private bool NameAlreadyUsed(string name)
        {
            return DataStorage.GetInstance().GetListCount(name) > 1;
        }

        private bool ValidateName()
        {
            string name = _listName.Text.Trim();
            if ((name == null) || name == "")
            {
                MessageBox.Show(global::LantaLia.Configuration.Properties.Resources.ListEmptyNameMessage, global::LantaLia.Configuration.Properties.Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            if (NameAlreadyUsed(name))
            {
                MessageBox.Show(String.Format(global::LantaLia.Configuration.Properties.Resources.ListAlreadyExists, name), global::LantaLia.Configuration.Properties.Resources.InvalidInputCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            this._ListNameOrig = this._listInfo.Name;
            this._listName.Text = name;
            return true;
        }
    

        private void InsertItem()
        {
            if (_addItemText.Text != "")
            {
                var exists = false;
                DataStorage.RuleInfo objectInfo = new DataStorage.RuleInfo(_addItemText.Text, "", "", "");

            foreach (var item in _items)
                {
                    if (((DataStorage.RuleInfo)item).ObjectName == objectInfo.ObjectName)
                    {
                        exists = true;
                    }
                }

                if (!exists)
                {
                    _dataStore.Updated = true;
                    this._items.Add(objectInfo);

                    this._addItemText.Text = "";
                }

                UpdateListBox();
            }
        }

        private void AddToListItem(string filename)
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            List<string> valueList = _dataStore.ReadListItems(filename);

            Dictionary<string, string> tst = new Dictionary<string, string>();

            foreach (DataStorage.RuleInfo item in _items)
            {
                tst[((DataStorage.RuleInfo)item).ObjectName] = "";
            }

            foreach (var value in valueList)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    DataStorage.RuleInfo objectInfo = new DataStorage.RuleInfo(value, "", "", "");
                    if (tst.ContainsKey(value) == false)
                    {
                        tst[value] = "";
                        this._items.Add(objectInfo);
                        _dataStore.Updated = true;
                    }
                }
            }
            UpdateListBox();
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        private void UpdateListBox()
        {
            this._listItems.SuspendLayout();
            this._listItems.Items.Clear();
            foreach (DataStorage.RuleInfo item in _items)
            {
                this._listItems.Items.Add(((DataStorage.RuleInfo)item).ObjectName);
            }
            this._listItems.ResumeLayout();
        }

        private void _addList_Click(object sender, EventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// _browse_Click call the FileDialog form for the user to find a list of String to be inserted in the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        void _browse_Click(object sender, EventArgs e)
        {
            DialogResult result = _openFileDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                string filename = _openFileDialog1.FileName;
                AddToListItem(filename);
            }
        }

  

        private void _insertItem_Click(object sender, EventArgs e)
        {
            InsertItem();
        }

        private void Lists_Leave(object sender, EventArgs e)
        {
            SaveData();
        }

        private void _deleteButton_Click(object sender, EventArgs e)
        {
            bool modified = false;
            DataStorage.ListInfo list = _dataStore.FindList(_listName.Text);
            List<object> itemsToDelete = new List<object>();
            foreach (var item in _listItems.SelectedItems)
            {
                itemsToDelete.Add(item);
            }
            foreach (var item in itemsToDelete)
            {
                _listItems.Items.Remove(item);
                string itemStr = _listItems.GetItemText(item);
                list.RemoveListItem(itemStr);
                modified = true;
            }
            _dataStore.Updated = modified;
        }

        #region EventHandling. 
        private void _listItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            object item = _listItems.SelectedItem;
            if (item != null)
            {
                _deleteButton.Enabled = true;
            }
            else
            {
                _deleteButton.Enabled = false;
            }
        }

        private void Name_TextChanged(object sender, EventArgs e)
        {
            if (_listInfo != null && (_listInfo.Name.Equals(_listName.Text) == false))
            {
                _listInfo.Name = _listName.Text.Trim();
                FireUpdateDataEvent();
            }
        }

        /// <summary>
        /// Catch the ESC Key down and restore the original name if we have one
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Name_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape && _listInfo != null)
                this._listName.Text = this._ListNameOrig;
        }

        private void Description_TextChanged(object sender, EventArgs e)
        {
            if (_listInfo != null && (_listInfo.Description.Equals(_listDescription.Text) == false))
            {
                _listInfo.Description = _listDescription.Text;
            }
        }
        private void _priority_ValueChanged(object sender, EventArgs e)
        {
            if (_listInfo != null)
            {
                if (_listInfo.Priority.Equals(_priority.Value.ToString()) == false)
                {
                    _listInfo.Priority = _priority.Value.ToString();
                }
            }
        }

        private void _addItemText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                InsertItem();
            }
        }

        private void _listName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {

            e.Cancel = !ValidateName();
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }


}
