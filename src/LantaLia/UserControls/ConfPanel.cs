using System.Windows.Forms;

namespace LantaLia.Configuration.UserControls
{
    internal delegate void UpdateDataHandler(object sender, UpdateEvent e);

    /// <summary>
    /// Base of the panels shown on the right of the tree. A group node shows a plain ConfPanel;
    /// the panels of the item nodes override the hooks they need. UpdateDataEvent tells the node
    /// that its text or icon may have changed.
    /// </summary>
    public class ConfPanel : UserControl
    {
        internal event UpdateDataHandler UpdateDataEvent;

        public virtual void SetConfigurationData(object data) { }

        public virtual void RefreshData() { }

        public virtual void UpdateUserData() { }

        public virtual void PanelLeave() { }

        public virtual void SaveData() { }

        public virtual bool ValidateInput()
        {
            return true;
        }

        protected void FireUpdateDataEvent()
        {
            if (UpdateDataEvent != null)
                UpdateDataEvent(this, new UpdateEvent());
        }
    }

    /// <summary>
    /// A tree node shown with a radio button image; selecting it clears its checked siblings.
    /// The tree's image list holds radio_unchecked at 1 and radio_checked at 2.
    /// </summary>
    public class RadioTreeNode : TreeNode
    {
        private const int UncheckedImage = 1;
        private const int CheckedImage = 2;

        public bool Selected
        {
            get { return ImageIndex == CheckedImage; }
        }

        public void Select()
        {
            TreeNodeCollection siblings = Parent != null ? Parent.Nodes : TreeView.Nodes;
            foreach (TreeNode node in siblings)
                if (node is RadioTreeNode)
                    node.ImageIndex = node.SelectedImageIndex = UncheckedImage;
            ImageIndex = SelectedImageIndex = CheckedImage;
        }
    }
}
