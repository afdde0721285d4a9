using System.Linq;
using System.Windows.Forms;
using LantaLia.AppControls;
using LantaLia.UserControls;
using Xunit;
using Resources = LantaLia.Configuration.Properties.Resources;

namespace LantaLia.Tests
{
    public class ServerTests
    {
        [Fact]
        public void AServerConnectsOnRefreshAndListsItsCamerasButNotWithAWrongPassword()
        {
            using (StandInServer server = new StandInServer())
            {
                App.Reset();
                MainForm form = App.Start();
                try
                {
                    form.ConfigurationAddServer_Click(null, null);
                    TreeNode node = form.TreeView.SelectedNode;
                    Servers panel = (Servers)((ConfTreeNode)node).Contents;
                    Assert.Equal(ConfToolGlobals.DefaultServerAdress + " - [" + Resources.ServerNotConnected + "]", node.Text);
                    App.Find<TextBox>(panel, "_serverAddress").Text = server.Url;
                    App.Find<TextBox>(panel, "_userName").Text = StandInServer.User;
                    TextBox password = App.Find<TextBox>(panel, "_password");
                    password.Text = StandInServer.Password;

                    form.ConfigurationRefresh_Click(null, null);
                    Assert.Equal(server.Url, node.Text);
                    Assert.Equal(new[] { "Gate camera", "Exit camera", "Parking camera" },
                        App.Find<ListBox>(panel, "_cameras").Items.Cast<object>().Select(c => c.ToString()));

                    password.Text = "wrong";
                    form.ConfigurationRefresh_Click(null, null);
                    Assert.Equal(server.Url + " - [" + Resources.ServerNotConnected + "]", node.Text);
                    Assert.Empty(App.Find<ListBox>(panel, "_cameras").Items);

                    // A second server with the same address, or none, is refused with a message.
                    form.ConfigurationAddServer_Click(null, null);
                    Servers second = (Servers)((ConfTreeNode)form.TreeView.SelectedNode).Contents;
                    using (MessageBoxAnswer answer = new MessageBoxAnswer("OK"))
                    {
                        App.Find<TextBox>(second, "_serverAddress").Text = server.Url;
                        Assert.False(second.ValidateInput());
                        App.Find<TextBox>(second, "_serverAddress").Text = " ";
                        Assert.False(second.ValidateInput());
                        Assert.Equal(new[] { Resources.InvalidInputCaption, Resources.InvalidInputCaption }, answer.Captions);
                    }
                    App.Find<TextBox>(second, "_serverAddress").Text = "http://localhost:9/";
                    Assert.True(second.ValidateInput());
                }
                finally
                {
                    App.Close();
                }
            }
        }
    }
}
