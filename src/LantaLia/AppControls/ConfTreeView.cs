using System.Windows.Forms;
using LantaLia.Configuration.UserControls;
using LantaLia.UserControls;

namespace LantaLia.AppControls
{
    /// <summary>
    /// The configuration tree of MainForm. Group nodes show the closed or open folder image as
    /// they collapse or expand.
    /// </summary>
    public class ConfTreeView : TreeView
    {
        public TreeNode AddItem(TreeNode node)
        {
            Nodes.Add(node);
            return node;
        }

        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            e.Node.ImageIndex = e.Node.SelectedImageIndex = ConfTreeNode.FolderOpenImage;
            base.OnAfterExpand(e);
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            e.Node.ImageIndex = e.Node.SelectedImageIndex = ConfTreeNode.FolderClosedImage;
            base.OnAfterCollapse(e);
        }
    }

    /// <summary>
    /// A node of the configuration tree with the panel that shows it. A group node has a plain,
    /// empty panel and cannot be deleted. The node refreshes its text and image whenever its
    /// panel fires the update event.
    /// </summary>
    public class ConfTreeNode : TreeNode
    {
        // Indexes into MainForm's image list.
        internal const int FolderClosedImage = 0;
        internal const int FolderOpenImage = 1;
        internal const int ServerImage = 2;
        internal const int ConnectionImage = 3;
        internal const int ListImage = 4;
        internal const int EmptyImage = 5;
        internal const int DisabledConnectionImage = 6;

        private readonly ConfPanel _contents;

        public ConfPanel Contents { get { return _contents; } }

        public virtual bool IsDeleteable { get { return false; } }

        protected ConfTreeNode(string text, ConfPanel contents, object data)
        {
            Text = text;
            _contents = contents;
            _contents.Dock = DockStyle.Fill;
            _contents.SetConfigurationData(data);
            _contents.UpdateDataEvent += delegate { UpdateNode(); };
            UpdateNode();
        }

        public virtual bool SafeToDelete()
        {
            return true;
        }

        /// <summary>
        /// Removes the node's entry from the data store, then the node from the tree.
        /// </summary>
        public virtual void Delete()
        {
            Remove();
        }

        protected virtual void UpdateNode()
        {
            ImageIndex = SelectedImageIndex = FolderClosedImage;
        }
    }

    public class ServerGroupTreeNode : ConfTreeNode
    {
        public ServerGroupTreeNode() : base("Servers", new ConfPanel(), null) { }

        public ServerTreeNode AddServer(DataStorage.ServerInfo serverInfo)
        {
            ServerTreeNode node = new ServerTreeNode(serverInfo);
            Nodes.Add(node);
            return node;
        }
    }

    public class ServerTreeNode : ConfTreeNode
    {
        private readonly DataStorage.ServerInfo _serverInfo;

        public ServerTreeNode(DataStorage.ServerInfo serverInfo) : base(serverInfo.ToString(), new Servers(), serverInfo)
        {
            _serverInfo = serverInfo;
        }

        public override bool IsDeleteable { get { return true; } }

        public override void Delete()
        {
            DataStorage.GetInstance().RemoveServer(_serverInfo.Host);
            base.Delete();
        }

        protected override void UpdateNode()
        {
            Text = ((Servers)Contents).ServerInfo.ToString();
            ImageIndex = SelectedImageIndex = ServerImage;
        }
    }

    public class ConnectionGroupTreeNode : ConfTreeNode
    {
        public ConnectionGroupTreeNode() : base("Connections", new ConfPanel(), null) { }

        public ConnectionTreeNode AddConnection(DataStorage.ConnectionInfo connectionInfo)
        {
            ConnectionTreeNode node = new ConnectionTreeNode(connectionInfo);
            Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Called after the connection licence key changed: the active connections beyond the
        /// allowed count, in tree order, become inactive.
        /// </summary>
        public void CLKChanged()
        {
            int active = 0;
            foreach (ConnectionTreeNode node in Nodes)
            {
                RenbedorConnections connection = (RenbedorConnections)node.Contents;
                if (connection.ConnectionEnabled && ++active > DataStorage.GetInstance().AllowedConnections)
                    connection.SetActiveState(false);
            }
        }
    }

    public class ConnectionTreeNode : ConfTreeNode
    {
        public ConnectionTreeNode(DataStorage.ConnectionInfo connectionInfo) : base(connectionInfo.Name, new RenbedorConnections(), connectionInfo)
        {
            Tag = Contents;
        }

        public override bool IsDeleteable { get { return true; } }

        public override void Delete()
        {
            DataStorage.GetInstance().RemoveConnection(((RenbedorConnections)Contents).ConnectionInfo.Name);
            base.Delete();
        }

        protected override void UpdateNode()
        {
            RenbedorConnections connection = (RenbedorConnections)Contents;
            Text = connection.ConnectionDisplayName;
            ImageIndex = SelectedImageIndex = connection.ConnectionEnabled ? ConnectionImage : DisabledConnectionImage;
        }
    }

    public class ListGroupTreeNode : ConfTreeNode
    {
        public ListGroupTreeNode() : base("Lists", new ConfPanel(), null) { }

        public ListTreeNode AddList(DataStorage.ListInfo listInfo)
        {
            ListTreeNode node = new ListTreeNode(listInfo);
            Nodes.Add(node);
            return node;
        }
    }

    public class ListTreeNode : ConfTreeNode
    {
        public ListTreeNode(DataStorage.ListInfo listInfo) : base(listInfo.Name, new Lists(), listInfo) { }

        public override bool IsDeleteable { get { return true; } }

        public override void Delete()
        {
            DataStorage.GetInstance().RemoveList(((Lists)Contents).ListInfo.Name);
            base.Delete();
        }

        protected override void UpdateNode()
        {
            Text = ((Lists)Contents).ListInfo.Name;
            ImageIndex = SelectedImageIndex = ListImage;
        }
    }

    public class LicenseGroupTreeNode : ConfTreeNode
    {
        public LicenseGroupTreeNode() : base("License", new ConfPanel(), null) { }

        public LicenseTreeNode AddLicense(string text)
        {
            LicenseTreeNode node = new LicenseTreeNode(text);
            Nodes.Add(node);
            return node;
        }
    }

    /// <summary>
    /// Shows the licence panel; its text and colour follow the panel's licence status.
    /// </summary>
    public class LicenseTreeNode : ConfTreeNode
    {
        public LicenseTreeNode(string text) : base(text, new LicenseCheck(), null) { }

        protected override void UpdateNode()
        {
            LicenseCheck license = (LicenseCheck)Contents;
            if (license.LicenseStatus != null)
            {
                Text = license.LicenseStatus;
                ForeColor = license.LicenseStatusColor;
            }
            ImageIndex = SelectedImageIndex = EmptyImage;
        }
    }
}
